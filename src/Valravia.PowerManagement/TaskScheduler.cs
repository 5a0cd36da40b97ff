/*
 * Shuts down or hibernates the machine at a set time: every day, on chosen weekdays, or once. It
 * also raises a flag a set time span before that time. The settings are kept in an XML file under
 * the user's documents folder. A fresh file is a bare skeleton from CreateSchedulerFile,
 * SaveSchedulerFile writes values into it and LoadSchedulerFile reads them back. Two System.Timers
 * timers tick every second on thread-pool threads, and each tick works out the next execute time
 * again. executedDateTime and remindedDateTime make each execute time trigger only once.
 * SetTaskScheduler starts or stops the timers to match the active and reminder flags.
 */
using System;
using System.IO;
using System.Xml;
using System.Timers;
using Valravia.PowerManagement.PowerSchemeForWin7;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.Common.Win32;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;

namespace Valravia.PowerManagement
{
    public class TaskScheduler
    {
        private bool active;                                // regular shutdown activation
        /// <summary>
        /// weekday is indexed by DayOfWeek, 0 being Sunday. dateTime gives the time of day, and for
        /// OneTime also the date.
        /// </summary>
        private TimeFrequency frequency = new TimeFrequency();
        private bool reminder;                              // reminder activation
        /// <summary>
        /// Stored in the file as whole minutes.
        /// </summary>
        private TimeSpan reminderTimeSpan;
        /// <summary>
        /// Set to true by the reminder timer. It is cleared only through the DoReminder setter.
        /// </summary>
        private bool doReminder;
        /// <summary>
        /// Starts as default(DateTime), so the first real execute time always counts as new.
        /// </summary>
        private DateTime executedDateTime;                  // the execute time already acted on
        private DateTime remindedDateTime;                  // the execute time already reminded of

        /// <summary>
        /// Both timers are created disabled. Because AutoReset defaults to true, once enabled they
        /// tick every second.
        /// </summary>
        private Timer schedulerMonitor;
        private Timer reminderMonitor;

        // task scheduler file location
        public string schedulerFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                        + @"\\Evritra\\Energy Saver Assistant\\User\\"
                                        + @"TaskScheduler.xml";

        /// <summary>
        /// The one-second interval works with the 0-or-1-second windows in the handlers: whole
        /// seconds are truncated, so some tick always lands in such a window.
        /// </summary>
        public TaskScheduler()
        {
            // scheduler monitor
            schedulerMonitor = new Timer();
            schedulerMonitor.Elapsed += new ElapsedEventHandler(OnSchedulerMonitor);
            schedulerMonitor.Interval = 1000;

            // reminder monitor
            reminderMonitor = new Timer();
            reminderMonitor.Elapsed += new ElapsedEventHandler(OnReminderMonitor);
            reminderMonitor.Interval = 1000;
        }

        // properties
        public bool Active
        {
            get
            {
                return active;
            }
        }

        public TimeFrequency Frequency
        {
            get
            {
                return frequency;
            }
        }

        public bool Reminder
        {
            get
            {
                return reminder;
            }
        }

        public TimeSpan ReminderTimeSpan
        {
            get
            {
                return reminderTimeSpan;
            }
        }

        public bool DoReminder
        {
            get
            {
                return doReminder;
            }
            set
            {
                doReminder = value;
            }
        }

        public DateTime NextShutdownTime
        {
            get
            {
                // Worked out again on each read. It is in the past when nothing is scheduled.
                return GetExecuteDateTime(DateTime.Now);
            }
        }

        /// <summary>
        /// Chooses between hibernate and shutdown in Execute. PowerMgmtWrapper sets it from the
        /// power-button setting.
        /// </summary>
        private bool isHibernate;
        public bool IsHibernate
        {
            get
            {
                return isHibernate;
            }
            set
            {
                isHibernate = value;
            }
        }
        

        /// <summary>
        /// Fires when 0 or 1 whole seconds remain, once for each execute time, since two ticks
        /// fall in that window; GetExecuteTimeLeft returns -1 for inactive or past times, so those
        /// never trigger.
        /// </summary>
        private void OnSchedulerMonitor(Object sender, EventArgs e)
        {
            DateTime executeDateTime = GetExecuteDateTime(DateTime.Now);
            // get the left seconds to execute task
            int timeLeft = GetExecuteTimeLeft();

            // shutdown or hibernate
            if (timeLeft <= 1 && timeLeft > -1 && executeDateTime != executedDateTime)
            {
                // The time is recorded before Execute runs, so the next tick in the same
                // two-second window does not act again.
                executedDateTime = executeDateTime;
                Execute();
            }
        }

        /// <summary>
        /// Only raises the flag, once for each execute time; clearing DoReminder is left to
        /// whoever reads it.
        /// </summary>
        private void OnReminderMonitor(Object sender, EventArgs e)
        {
            DateTime executeDateTime = GetExecuteDateTime(DateTime.Now);
            // get the left seconds to activate reminder
            int timeLeft = GetReminderTimeLeft();

            // reminder
            if (timeLeft <= 1 && timeLeft > -1 && executeDateTime != remindedDateTime)
            {
                // Keying on the execute time, not the reminder time, means changing the span does
                // not raise the flag again for the same shutdown.
                remindedDateTime = executeDateTime;
                doReminder = true;
            }
        }

        // calculate the next execute time
        public DateTime GetExecuteDateTime(DateTime timeNow)
        {
            // none of shutdown is available
            if ( !active )
            {
                // A time one day before now stands for "nothing scheduled". GetExecuteTimeLeft
                // then gives -1, and the reminder check sees a negative gap.
                return timeNow.AddDays(-1);
            }

            // valid schedule task is available
            DateTime executeDateTime = new DateTime(timeNow.Year, timeNow.Month, timeNow.Day,
                frequency.dateTime.Hour, frequency.dateTime.Minute, frequency.dateTime.Second);
            // The candidate is today at the configured time of day. The stored date is used only
            // by OneTime.
            switch (frequency.dateFrequency)
            {
                case DateFrequency.Everyday:

                    // A time equal to now counts as passed. For example, at 22:00 a setting of
                    // 21:30 becomes tomorrow 21:30, and 23:00 stays today.
                    if ( executeDateTime.CompareTo(timeNow) <= 0 )
                    {
                        executeDateTime = executeDateTime.AddDays(1);
                    }

                    break;

                case DateFrequency.SpecificDate:

                    // check whether any of weekday is available
                    int indexDay = 0;
                    // Looks for at least one chosen weekday. Without one, the search below would
                    // never stop.
                    for (; indexDay < frequency.weekday.Length; indexDay++)
                    {
                        if (frequency.weekday[indexDay])
                        {
                            break;
                        }
                    }

                    // none of weekday is available
                    if (indexDay == frequency.weekday.Length)
                    {
                        return timeNow.AddDays(-1);
                    }

                    // at least one of weekday is available
                    if ( executeDateTime < timeNow )
                    {
                        executeDateTime = executeDateTime.AddDays(1);
                    }
                    indexDay = (int)executeDateTime.DayOfWeek;
                    // Walks forward from the candidate's weekday until it finds a chosen one.
                    // After Saturday (6) it wraps to 0 (Sunday). The loop ends because a chosen
                    // day was found above.
                    while (!frequency.weekday[indexDay])
                    {
                        if (indexDay < (int)DayOfWeek.Saturday)
                        {
                            indexDay++;
                        }
                        else
                        {
                            indexDay -= (int)DayOfWeek.Saturday;
                        }
                    }
                    // Turns the found weekday into a day offset. For example, with a Friday (5)
                    // candidate and only Monday (1) chosen, the loop goes 5, 6, 0, 1, so 1 + 7 - 5
                    // = 3 days are added. With a Tuesday candidate and Thursday chosen, 2 days are
                    // added.
                    if ((int)executeDateTime.DayOfWeek < indexDay)
                    {
                        executeDateTime = executeDateTime.AddDays(
                            indexDay - (int)executeDateTime.DayOfWeek);
                    }
                    else if ((int)executeDateTime.DayOfWeek > indexDay)
                    {
                        executeDateTime = executeDateTime.AddDays(
                            indexDay + 7 - (int)executeDateTime.DayOfWeek);
                    }

                    break;

                case DateFrequency.OneTime:
                    // The stored moment is returned as it is even when it has passed. In that case
                    // GetExecuteTimeLeft gives -1 and nothing runs.
                    executeDateTime = frequency.dateTime;

                    break;

                default:
                    // A frequency number from the file outside the enum's values lands here,
                    // because the cast does not check the range.
                    executeDateTime = timeNow.AddDays(-1);
                    break;
            }

            return executeDateTime;
        }

        // calculate the seconds between now and the execute time
        private int GetExecuteTimeLeft()
        {
            // none of shutdown is available
            if (!active)
            {
                return -1;
            }

            int secondsLeft = -1;
            DateTime timeNow = DateTime.Now;
            TimeSpan timeSpan = GetExecuteDateTime(timeNow) - timeNow;
            if (timeSpan.TotalSeconds >= 0)
            {
                // Truncation maps 1.9 seconds to 1 and 0.4 to 0, which makes the handlers' 0-to-1
                // window.
                secondsLeft = (int)timeSpan.TotalSeconds;
            }

            return secondsLeft;
        }

        // calculate the seconds between now and the reminder time
        private int GetReminderTimeLeft()
        {
            // none of reminder is available
            if (!reminder)
            {
                // This does not check active. An inactive schedule still gives -1 below, because
                // its execute time is in the past.
                return -1;
            }

            int secondsLeft = -1;
            DateTime timeNow = DateTime.Now;
            TimeSpan timeSpan = GetExecuteDateTime(timeNow) - timeNow;
            // Once less than the span remains, the result is -1, so the flag can only be raised in
            // the second the span is reached. Example: execute at 23:00 with 10 minutes. At
            // 22:49:59.5 the gap is 600.5 s, which gives 0, and the flag is raised.
            if (timeSpan >= reminderTimeSpan)
            {
                secondsLeft = (int)(timeSpan.TotalSeconds - reminderTimeSpan.TotalSeconds);
            }

            return secondsLeft;
        }
        
        // load task scheduler file
        public bool LoadSchedulerFile()
        {
            // The file must first exist through CreateSchedulerFile and hold values through
            // SaveSchedulerFile. Empty skeleton elements fail Boolean.Parse.
            if (!File.Exists(schedulerFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(schedulerFileName);

                XmlElement Root = xmlDoc.DocumentElement;
                if (Root.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }

                // node "Scheduler"
                XmlElement elemScheduler = (XmlElement)Root.SelectSingleNode("Scheduler");
                if (elemScheduler.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }

                XmlElement elemTmp = (XmlElement)elemScheduler.SelectSingleNode("Week");
                int indexDW = 0;
                // Week children are matched to weekday slots by position, so Day1 goes to Sunday.
                // More children than slots throws, and the catch turns that into false.
                foreach (XmlNode childNode in elemTmp.ChildNodes)
                {
                    frequency.weekday[indexDW++] = Boolean.Parse(childNode.InnerText);
                }
                // Fields are set as they are read, so a failure partway leaves earlier fields
                // already changed.
                active = Boolean.Parse(elemScheduler.SelectSingleNode("Active").InnerText);
                frequency.dateFrequency = (DateFrequency)Int32.Parse(
                    elemScheduler.SelectSingleNode("Frequency").InnerText.Trim());
                // Date and time are parsed with the current culture, the same one Save uses to
                // write them. Seconds come from the Time text; the short time pattern commonly
                // leaves them out, which makes them 0.
                DateTime tmpDate = Convert.ToDateTime(elemScheduler.SelectSingleNode("Date").InnerText);
                DateTime tmpTime = Convert.ToDateTime(elemScheduler.SelectSingleNode("Time").InnerText);
                frequency.dateTime = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day,
                    tmpTime.Hour, tmpTime.Minute, tmpTime.Second);

                reminder = Boolean.Parse(elemScheduler.SelectSingleNode("Reminder").InnerText);
                reminderTimeSpan = new TimeSpan(0, Int32.Parse(
                    elemScheduler.SelectSingleNode("ReminderTimeSpan").InnerText), 0);
            }
            catch (SystemException)
            {
                // Missing nodes, bad text, index and I/O errors all come from SystemException and
                // end in false.
                DebugLogger.WriteLine("[ERROR]Failed to load schedule file!");
                return false;
            }

            return true;
        }

        // create task scheduler file
        public bool CreateSchedulerFile()
        {
            // This runs outside the try, so a failure to create the folder throws to the caller
            // instead of returning false.
            if (!Directory.Exists(Path.GetDirectoryName(schedulerFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(schedulerFileName));
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
            # region write xml
                //创建类型声明节点
                XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", String.Empty);
                xmlDoc.AppendChild(node);

                // Load and Save find the Scheduler values by name, so their order does not matter.
                // The Week children, however, are read by position.
                XmlElement elemRoot = xmlDoc.CreateElement("root");
                xmlDoc.AppendChild(elemRoot);

                // node "Scheduler"
                XmlElement elemScheduler = xmlDoc.CreateElement("Scheduler");
                elemRoot.AppendChild(elemScheduler);

                XmlElement elemActive = xmlDoc.CreateElement("Active");
                elemScheduler.AppendChild(elemActive);
                XmlElement elemFrequency = xmlDoc.CreateElement("Frequency");
                elemScheduler.AppendChild(elemFrequency);
                XmlElement elemDate = xmlDoc.CreateElement("Date");
                elemScheduler.AppendChild(elemDate);

                XmlElement elemWeek = xmlDoc.CreateElement("Week");
                elemScheduler.AppendChild(elemWeek);
                // Seven empty day elements in Sunday-first order, matching the weekday index.
                for (int i = 1; i <= 7; i++)
                {
                    XmlElement elemDay = xmlDoc.CreateElement(String.Format("Day{0}", i.ToString()));
                    elemWeek.AppendChild(elemDay);
                }

                XmlElement elemTime = xmlDoc.CreateElement("Time");
                elemScheduler.AppendChild(elemTime);
                XmlElement elemReminder = xmlDoc.CreateElement("Reminder");
                elemScheduler.AppendChild(elemReminder);
                XmlElement elemReminderTimeSpan = xmlDoc.CreateElement("ReminderTimeSpan");
                elemScheduler.AppendChild(elemReminderTimeSpan);

                // save it
                xmlDoc.Save(schedulerFileName);
            # endregion
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to create schedule file!");
                return false;
            }

            return true;
        }

        // save task scheduler to file
        public bool SaveSchedulerFile()
        {
            // Needs the skeleton from CreateSchedulerFile. Save only fills in existing elements
            // and never adds new ones.
            if (!File.Exists(schedulerFileName))
            {
                DebugLogger.WriteLine("[ERROR]The file is not existed!");
                return false;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(schedulerFileName);

                XmlElement Root = xmlDoc.DocumentElement;
                if (Root.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }

                // node "Scheduler"
                XmlElement elemScheduler = (XmlElement)Root.SelectSingleNode("Scheduler");
                if (elemScheduler.FirstChild == null)
                {
                    DebugLogger.WriteLine("[ERROR]There is no child node in XmlNode!");
                    return false;
                }

                XmlElement elemTmp = (XmlElement)elemScheduler.SelectSingleNode("Week");
                int indexDW = 0;
                foreach (XmlNode childNode in elemTmp.ChildNodes)
                {
                    // Boolean.ToString writes "True" or "False", which Boolean.Parse accepts on
                    // load.
                    childNode.InnerText = frequency.weekday[indexDW++].ToString();
                }
                elemScheduler.SelectSingleNode("Active").InnerText = active.ToString();
                // The frequency is stored as its integer value, which Load casts back.
                elemScheduler.SelectSingleNode("Frequency").InnerText = ((int)frequency.dateFrequency).ToString();
                elemScheduler.SelectSingleNode("Date").InnerText = frequency.dateTime.ToShortDateString();
                elemScheduler.SelectSingleNode("Time").InnerText = frequency.dateTime.ToShortTimeString();
                elemScheduler.SelectSingleNode("Reminder").InnerText = reminder.ToString();
                // Stored as total minutes, and Load reads it back as whole minutes.
                elemScheduler.SelectSingleNode("ReminderTimeSpan").InnerText = 
                    reminderTimeSpan.TotalMinutes.ToString();

                // save it
                xmlDoc.Save(schedulerFileName);
            }
            catch (SystemException)
            {
                DebugLogger.WriteLine("[ERROR]Failed to save schedule file!");
                return false;
            }

            return true;
        }

        public void SetTaskScheduler()
        {
            // Each timer simply follows its flag. The reminder timer runs even when shutdown is
            // off, but then it never raises the flag.
            if (active)
            {
                schedulerMonitor.Enabled = true;
            }
            else
            {
                schedulerMonitor.Enabled = false;
            }

            if (reminder)
            {
                reminderMonitor.Enabled = true;
            }
            else
            {
                reminderMonitor.Enabled = false;
            }
        }

        /// <summary>
        /// Replaces the settings and resets the timers but does not write the file; the caller must
        /// call SaveSchedulerFile. executedDateTime is kept, so a new schedule that gives the same
        /// execute time does not trigger again.
        /// </summary>
        public void SetTaskScheduler(bool active, TimeFrequency frequency, bool reminder, TimeSpan reminderTimeSpan)
        {
            this.active = active;
            this.frequency = frequency;
            this.reminder = reminder;
            this.reminderTimeSpan = reminderTimeSpan;

            SetTaskScheduler();
        }

        // shutdown or hibernate
        private void Execute()
        {
            if (isHibernate)
            {
                SystemHibernate();
            }
            else
            {
                Shutdown();
            }
        }

        // shutdown
        private static void Shutdown()
        {
            SystemProf.DoExitWin(1);
        }

        // hibernate
        private static bool SystemHibernate()
        {
            // The suspend call is skipped if the privilege cannot be enabled. Execute ignores the
            // result.
            return SystemProf.EnableShutdownPrivilege() && PowrProf.SetSuspendState(true, false, false);
        }
    }
}
