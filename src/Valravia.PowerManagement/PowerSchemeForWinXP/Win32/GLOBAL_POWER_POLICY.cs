namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// User policy before machine policy, matching the native combined record.
    /// </summary>
    public struct GLOBAL_POWER_POLICY
    {
        public GLOBAL_USER_POWER_POLICY user;
        public GLOBAL_MACHINE_POWER_POLICY mach;
    }
}
