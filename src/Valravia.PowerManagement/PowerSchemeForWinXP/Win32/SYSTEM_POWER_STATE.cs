/*
 * Lists system power states as uint values from zero, ending at PowerSystemMaximum, which is 7.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public enum SYSTEM_POWER_STATE : uint{
        PowerSystemUnspecified,
        PowerSystemWorking,
        PowerSystemSleeping1,
        PowerSystemSleeping2,
        PowerSystemSleeping3,
        PowerSystemHibernate,
        PowerSystemShutdown,
        PowerSystemMaximum
    }
}
