/*
 * Holds a revision number plus separate processor power policies for AC and DC power.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public struct MACHINE_PROCESSOR_POWER_POLICY
    {
        public uint Revision;
        public PROCESSOR_POWER_POLICY ProcessorPolicyAc;
        public PROCESSOR_POWER_POLICY ProcessorPolicyDc;
    }
}
