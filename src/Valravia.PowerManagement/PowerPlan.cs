namespace Valravia.PowerManagement
{
    /// <summary>
    /// The five energy plans. The values are stored as integers in the scheme, config and
    /// statistics files; the PP_ names are the ones the front end uses for the same plans.
    /// </summary>
    public enum PowerPlan
    {
        Undefined = 0,
        Game,
        Web,
        Media,
        Office,
        UserDefine,

        HighPerformance = Game,

        PP_GAME = Game,
        PP_NEWS = Web,
        PP_VIDEO = Media,
        PP_WORKSTUDY = Office,
        PP_CUSTOMIZE = UserDefine,
    }
}
