/*
 * Managed copy of the native global machine power record; declaration order is the marshaled
 * order, so fields must not be moved.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public struct GLOBAL_MACHINE_POWER_POLICY
    {
        public uint Revision;
        public SYSTEM_POWER_STATE LidOpenWakeAc;
        public SYSTEM_POWER_STATE LidOpenWakeDc;
        public uint BroadcastCapacityResolution;
    }
}
