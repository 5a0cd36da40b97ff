namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// Flags holds the native AllowDemotion and AllowPromotion bits and their reserved bits.
    /// </summary>
    public struct PROCESSOR_POWER_POLICY_INFO
    {
        public uint TimeCheck;
        public uint DemoteLimit;
        public uint PromoteLimit;
        public byte DemotePercent;
        public byte PromotePercent;
        public byte Spare1;
        public byte Spare2;
        public uint Flags;
    }
}
