/*
 * Numbers power information levels as uint values from zero; NoUseElement1 and NoUseElement2 take
 * 6 and 7, so SystemPowerPolicyCurrent is 8 and ProcessorInformation is 11.
 */
namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public enum POWER_INFORMATION_LEVEL : uint{
        SystemPowerPolicyAc,
        SystemPowerPolicyDc,
        VerifySystemPolicyAc,
        VerifySystemPolicyDc,
        SystemPowerCapabilities,
        SystemBatteryState,
        NoUseElement1,
        NoUseElement2,
        SystemPowerPolicyCurrent,
        AdministratorPowerPolicy,
        SystemReserveHiberFile,
        ProcessorInformation,
    }
}
