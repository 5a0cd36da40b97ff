namespace Valravia.PowerManagement.Common
{
    /// <summary>
    /// The systems the program knows; WindowsXp and Windows7 are the front end's names.
    /// </summary>
    public enum WinVersion
    {
        WinXP,
        Win7,
        Other,

        WindowsXp = WinXP,
        Windows7 = Win7,
    }
}
