/*
 * Machine half of an XP scheme record, marshaled in declaration order, so fields may not be
 * reordered or retyped.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// Field order and types follow the native record; timeouts are in seconds.
    /// </summary>
    public struct MACHINE_POWER_POLICY
    {
        public uint Revision;
        public SYSTEM_POWER_STATE MinSleepAc;
        public SYSTEM_POWER_STATE MinSleepDc;
        public SYSTEM_POWER_STATE ReducedLatencySleepAc;
        public SYSTEM_POWER_STATE ReducedLatencySleepDc;
        public uint DozeTimeoutAc;
        public uint DozeTimeoutDc;
        /// <summary>
        /// The XP settings check expects a 90-minute hibernate time here as 5400 in the DC field,
        /// in seconds.
        /// </summary>
        public uint DozeS4TimeoutAc;
        public uint DozeS4TimeoutDc;
        public byte MinThrottleAc;
        public byte MinThrottleDc;
        /// <summary>
        /// pad1 and pad2 fill the two bytes after the throttle bytes, so the action policies that
        /// follow keep their native offsets.
        /// </summary>
        public byte pad1;
        public byte pad2;
        public POWER_ACTION_POLICY OverThrottledAc;
        public POWER_ACTION_POLICY OverThrottledDc;
    }
}
