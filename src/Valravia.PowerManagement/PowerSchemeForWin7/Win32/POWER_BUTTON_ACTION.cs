namespace Valravia.PowerManagement.PowerSchemeForWin7.Win32
{
    /// <summary>
    /// Values of the power button action setting, as Windows numbers them.
    /// </summary>
    public enum POWER_BUTTON_ACTION : uint
    {
        PowerButtonActionDoNothing = 0,
        PowerButtonActionSleep = 1,
        PowerButtonActionHibernate = 2,
        PowerButtonActionShutdown = 3,
    }
}
