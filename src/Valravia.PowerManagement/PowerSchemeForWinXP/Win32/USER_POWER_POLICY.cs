/*
 * User half of an XP scheme record, with AC and DC values for idle action, timeouts, sleep limits
 * and throttling. It is marshaled field by field in declaration order.
 */
using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// Field order and types follow the native record; timeouts are in seconds.
    /// </summary>
    public struct USER_POWER_POLICY
    {
        public uint Revision;
        public POWER_ACTION_POLICY IdleAc;
        public POWER_ACTION_POLICY IdleDc;
        public uint IdleTimeoutAc;
        public uint IdleTimeoutDc;
        public byte IdleSensitivityAc;
        public byte IdleSensitivityDc;
        public byte ThrottlePolicyAc;
        public byte ThrottlePolicyDc;
        public SYSTEM_POWER_STATE MaxSleepAc;
        public SYSTEM_POWER_STATE MaxSleepDc;
        /// <summary>
        /// SizeConst fixes the inline array at two uints, so the fields after it keep their native
        /// offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] Reserved;
        /// <summary>
        /// Display time is stored in seconds: 12 minutes is read back as 720.
        /// </summary>
        public uint VideoTimeoutAc;
        public uint VideoTimeoutDc;
        public uint SpindownTimeoutAc;
        public uint SpindownTimeoutDc;
        /// <summary>
        /// One-byte marshaling matches the native BOOLEAN. The default four-byte bool marshaling
        /// would shift every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool OptimizeForPowerAc;
        [MarshalAs(UnmanagedType.U1)]
        public bool OptimizeForPowerDc;
        public byte FanThrottleToleranceAc;
        public byte FanThrottleToleranceDc;
        public byte ForcedThrottleAc;
        public byte ForcedThrottleDc;
    }
}
