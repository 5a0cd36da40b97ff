/*
 * Lists power actions as uint values counted from zero, so PowerActionHibernate is 3 and
 * PowerActionWarmEject is 7.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public enum POWER_ACTION : uint{
        PowerActionNone,
        PowerActionReserved,
        PowerActionSleep,
        PowerActionHibernate,
        PowerActionShutdown,
        PowerActionShutdownReset,
        PowerActionShutdownOff,
        PowerActionWarmEject,
    }
}
