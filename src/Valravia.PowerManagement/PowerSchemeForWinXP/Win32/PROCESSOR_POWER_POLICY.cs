using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// DynamicThrottle holds the throttle policy (PROCESSOR_THROTTLE's numbers); Flags holds
    /// the native DisableCStates bit and its reserved bits.
    /// </summary>
    public struct PROCESSOR_POWER_POLICY
    {
        public uint Revision;
        public byte DynamicThrottle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Spare;
        public uint Flags;
        public uint PolicyCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PROCESSOR_POWER_POLICY_INFO[] Policy;
    }
}
