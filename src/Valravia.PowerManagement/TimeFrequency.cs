using System;

namespace Valravia.PowerManagement
{
    /// <summary>
    /// When the scheduled shutdown runs: weekday is indexed by DayOfWeek (Sunday = 0), and
    /// dateTime gives the time of day, and the date as well for a one-time run.
    /// </summary>
    public class TimeFrequency
    {
        public bool[] weekday = new bool[7];
        public DateFrequency dateFrequency;
        public DateTime dateTime;
    }
}
