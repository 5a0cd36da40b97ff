/*
 * Covers how TaskScheduler picks the next run time for every-day, chosen-weekday and one-time
 * plans, the value it gives when nothing is scheduled, and its file round trip. A fixed Friday
 * noon serves as now, and each scheduler made here is recorded so Dispose can switch it off
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Valravia.PowerManagement.Tests
{
    [Collection(WindowsCollection.Name)]
    public class TaskSchedulerTests : IDisposable
    {
        private readonly List<TaskScheduler> schedulers = new List<TaskScheduler>();

        // A Friday.
        private static readonly DateTime Now = new DateTime(2031, 3, 14, 12, 0, 0);

        /// <summary>
        /// Ticks the given weekdays, indexed by their DayOfWeek value with Sunday at 0, and sets
        /// the active flag with no reminder.
        /// </summary>
        private TaskScheduler Scheduler(bool active, DateFrequency dateFrequency, DateTime dateTime, params DayOfWeek[] days)
        {
            TimeFrequency frequency = new TimeFrequency { dateFrequency = dateFrequency, dateTime = dateTime };
            foreach (DayOfWeek day in days)
            {
                frequency.weekday[(int)day] = true;
            }
            TaskScheduler scheduler = new TaskScheduler();
            scheduler.SetTaskScheduler(active, frequency, false, TimeSpan.Zero);
            schedulers.Add(scheduler);
            return scheduler;
        }

        /// <summary>Stops the schedulers' one-second timers, which would otherwise act in later tests.</summary>
        public void Dispose()
        {
            foreach (TaskScheduler scheduler in schedulers)
            {
                // Reuses the scheduler's own frequency, so only the active flag changes.
                scheduler.SetTaskScheduler(false, scheduler.Frequency, false, TimeSpan.Zero);
            }
        }

        [Fact]
        public void GetExecuteDateTime_FollowsTheFrequency()
        {
            // For repeating plans only the time of day of these values counts; their date is
            // ignored.
            DateTime morning = new DateTime(2000, 1, 1, 8, 30, 0);
            DateTime evening = new DateTime(2000, 1, 1, 18, 0, 0);

            // Every day: 18:00 is still ahead at noon, so today; 8:30 has passed, so tomorrow.
            Assert.Equal(new DateTime(2031, 3, 14, 18, 0, 0), Scheduler(true, DateFrequency.Everyday, evening).GetExecuteDateTime(Now));
            Assert.Equal(new DateTime(2031, 3, 15, 8, 30, 0), Scheduler(true, DateFrequency.Everyday, morning).GetExecuteDateTime(Now));

            // Friday, with only Monday ticked: three days on.
            Assert.Equal(new DateTime(2031, 3, 17, 8, 30, 0), Scheduler(true, DateFrequency.SpecificDate, morning, DayOfWeek.Monday).GetExecuteDateTime(Now));
            // Friday after the time, with only Sunday ticked: wraps past Saturday.
            Assert.Equal(new DateTime(2031, 3, 16, 8, 30, 0), Scheduler(true, DateFrequency.SpecificDate, morning, DayOfWeek.Sunday).GetExecuteDateTime(Now));
            // Friday ticked, time not yet passed: today; time passed: a week on.
            Assert.Equal(new DateTime(2031, 3, 14, 18, 0, 0), Scheduler(true, DateFrequency.SpecificDate, evening, DayOfWeek.Friday).GetExecuteDateTime(Now));
            Assert.Equal(new DateTime(2031, 3, 21, 8, 30, 0), Scheduler(true, DateFrequency.SpecificDate, morning, DayOfWeek.Friday).GetExecuteDateTime(Now));

            DateTime once = new DateTime(2031, 4, 2, 22, 15, 0);
            // A one-time plan gives back its own date and time unchanged.
            Assert.Equal(once, Scheduler(true, DateFrequency.OneTime, once).GetExecuteDateTime(Now));
        }

        [Fact]
        public void GetExecuteDateTime_NothingScheduled_GivesADayBefore()
        {
            DateTime time = new DateTime(2000, 1, 1, 18, 0, 0);
            // An inactive plan, or a weekday plan with no day ticked, gives now minus one day, a
            // time already past.
            Assert.Equal(Now.AddDays(-1), Scheduler(false, DateFrequency.Everyday, time).GetExecuteDateTime(Now));
            Assert.Equal(Now.AddDays(-1), Scheduler(true, DateFrequency.SpecificDate, time).GetExecuteDateTime(Now));
        }

        [Fact]
        public void SchedulerFile_RoundTrip()
        {
            // The full date of a weekday plan's time is kept in the file as given.
            TaskScheduler scheduler = Scheduler(true, DateFrequency.SpecificDate, new DateTime(2031, 5, 6, 7, 30, 0), DayOfWeek.Monday, DayOfWeek.Wednesday);
            // The second call deactivates but turns the reminder on at five minutes, so the file
            // must carry these values and not the first call's.
            scheduler.SetTaskScheduler(false, scheduler.Frequency, true, TimeSpan.FromMinutes(5));
            Assert.True(scheduler.CreateSchedulerFile());
            Assert.True(scheduler.SaveSchedulerFile());

            TaskScheduler loaded = new TaskScheduler();
            Assert.True(loaded.LoadSchedulerFile());
            Assert.False(loaded.Active);
            Assert.True(loaded.Reminder);
            Assert.Equal(TimeSpan.FromMinutes(5), loaded.ReminderTimeSpan);
            Assert.Equal(DateFrequency.SpecificDate, loaded.Frequency.dateFrequency);
            Assert.Equal(new DateTime(2031, 5, 6, 7, 30, 0), loaded.Frequency.dateTime);
            // Weekday flags load as seven elements starting at Sunday, with Monday and Wednesday
            // set.
            Assert.Equal(new[] { false, true, false, true, false, false, false }, loaded.Frequency.weekday);
        }
    }
}
