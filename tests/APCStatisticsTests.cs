/*
 * Covers the twelve-month usage window of APCStatistics. UpdateStatistics books the hours since
 * StartTime to the plan in use, splits them at month ends, shifts the window when months have
 * passed and rebuilds it when StartTime lies outside it; the statistic file must round-trip. Slots
 * are built relative to the current month, so the checks hold on any day.
 */
using System;
using Xunit;

namespace Valravia.PowerManagement.Tests
{
    [Collection(WindowsCollection.Name)]
    public class APCStatisticsTests
    {
        /// <summary>
        /// Midnight on the first of the month, monthsFromNow months from the current one; negative
        /// values go back.
        /// </summary>
        private static DateTime MonthStart(int monthsFromNow)
        {
            DateTime now = DateTime.Now;
            return new DateTime(now.Year, now.Month, 1).AddMonths(monthsFromNow);
        }

        /// <summary>Twelve slots starting at the given month, each with the given Game hours.</summary>
        private static APCStatistics Statistics(int firstMonthFromNow, double hoursGame)
        {
            APCStatistics statistics = new APCStatistics(45, 30, 35, 25, 28);
            for (int i = 0; i < 12; i++)
            {
                DateTime month = MonthStart(firstMonthFromNow + i);
                // Each slot gets hoursGame plus its index, so the Game hours show which slot moved
                // where. The remaining hour arguments are zero.
                statistics.APCArray[i].Init(month.Year, month.Month, hoursGame + i, 0, 0, 0, 0);
            }
            return statistics;
        }

        [Fact]
        public void UpdateStatistics_SplitsHoursAtTheMonthEndAndAddsThemToThoseBooked()
        {
            APCStatistics statistics = Statistics(-1, 2);
            // Five hours before this month began, so the update crosses exactly one month end.
            statistics.StartTime = MonthStart(0).AddHours(-5);
            statistics.UpdateStatistics(PowerPlan.Game);

            // Slot 0 (last month) had 2 and gains the 5 hours before the boundary. Slot 1 had 2 +
            // 1 = 3 and gains the hours since the month began.
            Assert.Equal(2 + 5, statistics.APCArray[0].HoursGame, 6);
            double thisMonth = 3 + (DateTime.Now - MonthStart(0)).TotalHours;
            Assert.InRange(statistics.APCArray[1].HoursGame, thisMonth - 0.01, thisMonth + 0.01);
        }

        [Fact]
        public void UpdateStatistics_ShiftsTheWindowByMonths()
        {
            // Slots cover 14 to 3 months ago; the last update was at the start of the newest slot.
            APCStatistics statistics = Statistics(-14, 100);
            // Three months have passed, so the window moves up three slots: old slot 3 (103)
            // becomes slot 0 and old slot 11 (111) becomes slot 8.
            statistics.StartTime = MonthStart(-3);
            statistics.UpdateStatistics(PowerPlan.Office);

            AvgPowerConsumption[] slots = statistics.APCArray;
            Assert.Equal(MonthStart(-11).Month, slots[0].Month);
            Assert.Equal(MonthStart(0).Year, slots[11].Year);
            Assert.Equal(MonthStart(0).Month, slots[11].Month);
            // Kept slots move down with their hours; new ones start empty.
            Assert.Equal(103, slots[0].HoursGame);
            Assert.Equal(111, slots[8].HoursGame);
            Assert.Equal(0, slots[9].HoursGame);
            // The months since the last update are booked to the plan in use.
            Assert.Equal((MonthStart(-2) - MonthStart(-3)).TotalHours, slots[8].HoursOffice, 6);
            Assert.Equal((MonthStart(0) - MonthStart(-1)).TotalHours, slots[10].HoursOffice, 6);
        }

        [Fact]
        public void UpdateStatistics_ShiftsTheWholeWindowByTwelveMonthsOrMore()
        {
            // Slots cover 24 to 13 months ago, but the last update was five hours ago.
            APCStatistics statistics = Statistics(-24, 100);
            // The window is more than twelve months behind, so every slot is replaced. Only the
            // last five hours are booked, to slot 10, last month.
            statistics.StartTime = MonthStart(0).AddHours(-5);
            statistics.UpdateStatistics(PowerPlan.Office);

            AvgPowerConsumption[] slots = statistics.APCArray;
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(MonthStart(i - 11).Year, slots[i].Year);
                Assert.Equal(MonthStart(i - 11).Month, slots[i].Month);
                Assert.Equal(0, slots[i].HoursGame);
            }
            Assert.Equal(5, slots[10].HoursOffice, 6);
        }

        [Fact]
        public void UpdateStatistics_StartsOverWhenTheStartIsOutsideTheWindow()
        {
            // Slots start at this month but StartTime is last month, before slot 0, so the window
            // is rebuilt from the current month with no hours.
            APCStatistics statistics = Statistics(0, 50);
            statistics.StartTime = MonthStart(-1);
            statistics.UpdateStatistics(PowerPlan.Game);

            Assert.Equal(MonthStart(0).Month, statistics.APCArray[0].Month);
            Assert.Equal(0, statistics.APCArray[0].HoursGame);
            Assert.Equal(0, statistics.APCArray[11].HoursGame);
        }

        [Fact]
        public void StatisticFile_RoundTrip()
        {
            APCStatistics statistics = Statistics(-3, 1.5);
            statistics.APCArray[2].HoursUserDefined = 7.25;
            // Creates then saves the file. A second instance built with the same arguments loads
            // it and must match slot for slot, including the 7.25 user-defined hours.
            Assert.True(statistics.CreateStatisticFile());
            Assert.True(statistics.SaveStatisticFile());

            APCStatistics loaded = new APCStatistics(45, 30, 35, 25, 28);
            Assert.True(loaded.LoadStatisticFile());
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(statistics.APCArray[i].Year, loaded.APCArray[i].Year);
                Assert.Equal(statistics.APCArray[i].Month, loaded.APCArray[i].Month);
                Assert.Equal(statistics.APCArray[i].HoursGame, loaded.APCArray[i].HoursGame);
            }
            Assert.Equal(7.25, loaded.APCArray[2].HoursUserDefined);
        }
    }
}
