using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// Field order and types follow the native record, since it is marshaled by layout.
    /// </summary>
    public struct GLOBAL_USER_POWER_POLICY
    {
        public const uint EnablePasswordLogon = 0x04;

        public uint Revision;
        public POWER_ACTION_POLICY PowerButtonAc;
        public POWER_ACTION_POLICY PowerButtonDc;
        public POWER_ACTION_POLICY SleepButtonAc;
        public POWER_ACTION_POLICY SleepButtonDc;
        public POWER_ACTION_POLICY LidCloseAc;
        public POWER_ACTION_POLICY LidCloseDc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public SYSTEM_POWER_LEVEL[] DischargePolicy;
        public uint GlobalFlags;
    }
}
