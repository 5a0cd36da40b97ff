namespace Valravia.PowerManagement
{
    /// <summary>
    /// How often the scheduled shutdown runs; stored as an integer in the scheduler file.
    /// The DF_ names are the ones the front end uses.
    /// </summary>
    public enum DateFrequency
    {
        Everyday,
        SpecificDate,
        OneTime,

        DF_EVERYDAY = Everyday,
        DF_WEEKLY = SpecificDate,
        DF_ONETIME = OneTime,
    }
}
