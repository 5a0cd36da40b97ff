/*
 * Wraps a power-plan manager, a timed shutdown scheduler and power-consumption statistics behind
 * one interface, and most members just hand the call to one of them. Initialize must run first:
 * for the scheme, config, statistics and scheduler files it loads each one, and if that fails it
 * creates, saves and reloads it. It then arms the scheduler timers and applies the current scheme.
 * Switching plans charges the elapsed time to the outgoing plan in the statistics, applies the new
 * plan and rolls back on failure. The power-button hibernate setting is copied into the scheduler
 * so that timed shutdowns use the same action.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Valravia.PowerManagement.PowerSchemeForWin7;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;
using Valravia.PowerManagement.PowerSchemeForWinXP;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.Common.Win32;

namespace Valravia.PowerManagement
{
    /// <summary>
    /// Every member forwards to powerMgmt, scheduler, statistics or CommonInfo. Of these,
    /// statistics has no value until Initialize gets past its config step, so members that read it
    /// need Initialize first.
    /// </summary>
    public class PowerMgmtWrapper : IPowerMgmt     //the accessories of Power Management
    {
        private PowerMgmt powerMgmt;
        private TaskScheduler scheduler;
        /// <summary>
        /// Built in Initialize from the consumption figures of the first five user-defined schemes.
        /// It is null before that.
        /// </summary>
        private APCStatistics statistics;

        /// <summary>
        /// Process id of the last help viewer this object launched. A value of -1 means none has
        /// been launched yet.
        /// </summary>
        private int helpID = -1;

        /// <summary>
        /// Only builds the helpers; no file is read until Initialize.
        /// </summary>
        public PowerMgmtWrapper()
        {                                       
            powerMgmt = new PowerMgmt();
            scheduler = new TaskScheduler();
        }

        // next time to shutdown
        public DateTime NextShutdownTime
        {
            get
            {
                // The scheduler gives a time one day before now when no shutdown is active or no
                // weekday is chosen. So a result earlier than now means nothing is pending.
                return scheduler.NextShutdownTime;
            }
        }

        // get the OS type
        public WinVersion OSVersion
        {
            get
            {
                return CommonInfo.OSVersion;
            }
        }

        public PowerPlan CurrentPowerPlan
        {
            get
            {
                return powerMgmt.CurrentPlan;
            }
        }

        public int GetPowerConsumptionRatio(PowerPlan plan)
        {
            return powerMgmt.GetPowerConsumptionRatio(plan);
        }

        public AvgPowerConsumption[] AvgPowerConsumptionList
        {
            get
            {
                // Throws if read before Initialize has created statistics.
                return statistics.APCArray;
            }
        }

        public int ProcessUsage
        {
            get
            {
                return CommonInfo.GetProcessorUsage();
            }
        }

        public bool PowerButtonAction          
        {
            get
            {
                return powerMgmt.PowerButtonAction;
            }
        }

        // properties
        public bool RegularShutdown
        {
            get
            {
                return scheduler.Active;
            }
        }

        public TimeFrequency ShutdownFrequency
        {
            get
            {
                return scheduler.Frequency;
            }
        }

        public bool Reminder
        {
            get
            {
                return scheduler.Reminder;
            }
        }

        public TimeSpan ReminderTimeSpan
        {
            get
            {
                return scheduler.ReminderTimeSpan;
            }
        }

        public bool DoReminder
        {
            get
            {
                return scheduler.DoReminder;
            }
            set
            {
                scheduler.DoReminder = value;
            }
        }

        public int minBrightness
        {
            get
            {
                return powerMgmt.MinBrightness;
            }
        }

        public int maxBrightness
        {
            get
            {
                return powerMgmt.MaxBirghtness;
            }
        }

        public bool IsAdmin()
        {
            // Returns false only when the user is not an administrator and UAC is also off. With
            // UAC on, the result is true whatever the user's rights.
            if (!CommonInfo.IsAdmin() && !CommonInfo.IsUACEnable())
            {
                return false;
            }
            return true;
        }

        public bool IsUserMode()
        {
            return CommonInfo.IsUserMode();
        }
       
        public void RestoreDefaultPlan(bool flag)
        {
            // close other applications that may influence this application
            CommonInfo.CloseOtherApps();
            // With flag false only the other applications are closed. With true, the default is
            // restored only if the user-defined scheme can be loaded first.
            if (flag)
            {
                if (!powerMgmt.LoadUserDefinedScheme())
                    return;
                // restore the default
                powerMgmt.RestoreDefaultPlan();
            }
        }

        // initialize
        public bool Initialize()
        {
            // close other applications that may influence this application
            CommonInfo.CloseOtherApps();

            // load user defined power scheme
            if (!powerMgmt.LoadUserDefinedScheme())
            {
                // load predefined power scheme first
                if (!powerMgmt.LoadPredefinedScheme())
                {
                    // Without the predefined scheme there is nothing to build the user-defined
                    // file from, so start-up stops here.
                    DebugLogger.WriteLine("[ERROR]Failed to load predefined scheme!");
                    return false;
                }

                // create user defined power scheme file
                if (!powerMgmt.CreateUserDefinedSchemeFile())
                {
                    DebugLogger.WriteLine("[ERROR]Failed to create user defined scheme file!");
                    
                    return false;
                }

                // load user defined power scheme again
                if (!powerMgmt.LoadUserDefinedScheme())
                {
                    // Reading the new file back leaves the rest of Initialize in the same state as
                    // a start where the file already existed.
                    DebugLogger.WriteLine("[ERROR]Failed to load user defined scheme!");
                    return false;
                }
            }

            // load customized config file
            if (!powerMgmt.LoadConfigFile())
            {
                // A fresh config file is filled by SaveConfigFile before it is read. This is the
                // same create, save, reload pattern as the scheme file.
                if (!powerMgmt.CreateConfigFile())
                {
                    return false;
                }

                if (!powerMgmt.SaveConfigFile())
                {
                    return false;
                }

                if (!powerMgmt.LoadConfigFile())
                {
                    return false;
                }
            }

            // initialize power consumption data
            statistics = new APCStatistics(
                    powerMgmt.userDefinedSchemeList[0].PowerConsumption,
                    powerMgmt.userDefinedSchemeList[1].PowerConsumption,
                    powerMgmt.userDefinedSchemeList[2].PowerConsumption,
                    powerMgmt.userDefinedSchemeList[3].PowerConsumption,
                    powerMgmt.userDefinedSchemeList[4].PowerConsumption);

            // load power consumption data
            if (!statistics.LoadStatisticFile())
            {
                // The statistics object above reads userDefinedSchemeList entries 0 to 4, so that
                // list must hold at least five schemes. A missing statistics file is created,
                // seeded with the plan powerMgmt reports now, saved and read back.
                if (!statistics.CreateStatisticFile())
                {
                    return false;
                }

                statistics.CreateNewStatistics(CurrentPowerPlan);

                if (!statistics.SaveStatisticFile())
                {
                    return false;
                }

                if (!statistics.LoadStatisticFile())
                {
                    return false;
                }
            }

            // start time
            statistics.StartTime = DateTime.Now;
            // The start of this session is written to the file before anything else can update the
            // statistics.
            if ( !statistics.SaveStatisticFile() )
            {
                return false;
            }

            // load shutdown file
            if (!scheduler.LoadSchedulerFile())
            {
                // create shutdown file
                if (!scheduler.CreateSchedulerFile())
                {
                    return false;
                }

                // save regular shutdown information
                if (!scheduler.SaveSchedulerFile())
                {
                    return false;
                }

                // load regular shutdown file
                if (!scheduler.LoadSchedulerFile())
                {
                    return false;
                }
            }

            // set regular shutdown, hibernating when the power button does
            scheduler.IsHibernate = powerMgmt.PowerButtonAction;
            // The scheduler file must be loaded before this call, because SetTaskScheduler starts
            // or stops the timers from the loaded active and reminder flags. IsHibernate is set
            // first so that an early tick already uses the right action.
            scheduler.SetTaskScheduler();

            // verify power schemes
            if (!powerMgmt.VerifyPowerSchemes())
            {
                // Scheme checking and applying come last. A false from either makes Initialize
                // fail even though the files and timers are already set up.
                DebugLogger.WriteLine("[ERROR]Failed to verify power schemes!");
                return false;
            }

            // apply the power scheme
            if (!powerMgmt.ApplyScheme())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// One overload per settings type for each OS family. The caller chooses the type that fits
        /// OSVersion.
        /// </summary>
        public bool GetPowerPlanSettings(PowerPlan plan, ref PowerSchemeForWinXP.PowerPlanSettings settings)
        {
            return powerMgmt.GetPowerPlanSettings(plan, ref settings);
        }

        public bool GetPowerPlanSettings(PowerPlan plan, ref Valravia.PowerManagement.PowerSchemeForWin7.PowerPlanSettings settings)
        {
            return powerMgmt.GetPowerPlanSettings(plan, ref settings);
        }

        public bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWinXP.PowerPlanSettings settings)
        {
            return powerMgmt.SetPowerPlanSettings(plan, settings);
        }

        public bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWin7.PowerPlanSettings settings)
        {
            return powerMgmt.SetPowerPlanSettings(plan, settings);
        }

        // apply customize plan
        public bool ApplyPowerPlan(PowerPlan plan)
        {
            // update current power consumption data
            statistics.UpdateStatistics(CurrentPowerPlan);
          
            // save current power consumption data
           if (!statistics.SaveStatisticFile())
            {
                // A failed save returns before CurrentPlan is touched, so the plan stays as it
                // was.
                return false;
            }

            // save current plan
            PowerPlan currentPlan = powerMgmt.CurrentPlan;

            // change to apply new plan
            powerMgmt.CurrentPlan = plan;
            // The new plan is set before ApplyScheme and the old one put back if applying fails.
            // This way CurrentPlan never stays on a plan that could not be applied.
            if (!powerMgmt.ApplyScheme())
            {
                // rollback current plan and exit
                powerMgmt.CurrentPlan = currentPlan;
                return false;
            }

            // save the new plan for starting next 
            if (!powerMgmt.SaveConfigFile())
            {
                // At this point the new plan is active but not stored for the next start, and
                // false is returned.
                return false;
            }

            return true;
        }

        // hibernate is enabled or disabled by OEM
        public bool HibernateEnabled()
        {
            return powerMgmt.HibernateEnabled();
        }

        // open help file
        public bool OpenHelpFile()
        {
            try
            {
                // The first call opens the help file through the shell and keeps the viewer's
                // process id. Later calls bring that process's window forward.
                if (helpID < 0)
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.FileName = "ESA.chm";
                    myProcess.Start();

                    // DO NOT optimize it, this is used for hung_app
                    Thread.Sleep(1000);

                    // Close frees only this Process object; the viewer keeps running and only its
                    // id is kept.
                    helpID = myProcess.Id;
                    myProcess.Close();
                }
                else
                {
                    try
                    {
                        Process myProcess = Process.GetProcessById(helpID);
                        // A process with no main window is left as it is, and the method still
                        // returns true.
                        if (!myProcess.MainWindowHandle.Equals(IntPtr.Zero))
                        {
                            WindowProf.ShowWindow(myProcess.MainWindowHandle, (Int32)Flags.SW_SHOWNORMAL);
                            WindowProf.SetActiveWindow(myProcess.MainWindowHandle);
                            WindowProf.SetForegroundWindow(myProcess.MainWindowHandle);
                        }
                        myProcess.Close();
                    }
                    catch
                    {
                        // GetProcessById throws when no process with that id is running. In that
                        // case, for example after the viewer was closed, the help file is opened
                        // again and the new id is stored.
                        Process myProcess = new Process();
                        myProcess.StartInfo.FileName = "ESA.chm";
                        myProcess.Start();

                        // DO NOT optimize it, this is used for hung_app
                        Thread.Sleep(1000);

                        helpID = myProcess.Id;
                        myProcess.Close();
                    }
                }
            }
            catch
            {
                // Any failure to start the viewer ends in false.
                return false;
            }

            return true;
        }

        public bool AdjustMonitorBrightness(int brightness)
        {
            return powerMgmt.AdjustMonitorBrightness(brightness);
        }

        public bool ApplyPowerButtonAction(bool isHibernate)
        {
            // The && means the plan is not re-applied if setting the button fails. Re-applying
            // through ApplyPowerPlan also updates and saves the statistics. The scheduler flag
            // changes only when both steps succeed.
            if (powerMgmt.SetPowerButtonAction(isHibernate) && ApplyPowerPlan(CurrentPowerPlan))
            {
                scheduler.IsHibernate = isHibernate;
                return true;
            }
            return false;
        }

        public bool ApplyTaskPlan(bool regularShutdown)
        {
            // Keeps the stored frequency and reminder settings and changes only whether the timed
            // shutdown is on.
            return ApplyTaskPlan(regularShutdown, ShutdownFrequency, Reminder, ReminderTimeSpan);
        }
       
        // apply task plan
        public bool ApplyTaskPlan(bool regularShutdown, TimeFrequency shutdownFrequency, bool reminder, TimeSpan reminderTimeSpan)
        {
            // apply regular shutdown
            scheduler.SetTaskScheduler(regularShutdown, shutdownFrequency, reminder, reminderTimeSpan);

            // save scheduler file
            if (!scheduler.SaveSchedulerFile())
            {
                // SetTaskScheduler has already switched the timers, so a false here means the new
                // settings run but are not stored.
                return false;
            }

            return true;
        }
    }
}
