/*
 * Combines a user power policy and a machine power policy into one value.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public struct POWER_POLICY{
        public USER_POWER_POLICY user;
        public MACHINE_POWER_POLICY mach;
    }
}
