/*
 * Drives PowerMgmtWrapper end to end: first and repeated start-up, applying plans and the power
 * button action, editing plan settings on Windows 7 and XP, the shutdown scheduler and its
 * reminder, CPU usage, idle dimming, restoring defaults and rejecting a bad scheme file. Each
 * check starts a wrapper, acts through it, then reads Windows state through ReadValue,
 * ActiveScheme and Brightness and inspects the files written. The shared xUnit collection keeps
 * these from running in parallel with the other Windows tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.PowerSchemeForWin7;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;
using Xunit;
using XP = Valravia.PowerManagement.PowerSchemeForWinXP;

namespace Valravia.PowerManagement.Tests
{
    [Collection(WindowsCollection.Name)]
    public class PowerMgmtWrapperTests : WindowsStandIn
    {
        /// <summary>
        /// Single throws if no shipped scheme, or more than one, carries the plan, so the shipped
        /// set must hold each plan exactly once.
        /// </summary>
        private static Guid SchemeId(PowerPlan plan)
        {
            return ShippedSchemes().Single(scheme => scheme.SchemeType == plan).SchemeId;
        }

        [Fact]
        public void Initialize_WritesTheUserFilesCreatesTheSchemesAndAppliesTheGamePlan()
        {
            // Balanced is made active before the shipped schemes are deleted, so start-up has to
            // create all of them again.
            PwrMgmtFunc.SetCurrentScheme(PowrProf.SCHEME_BALANCED);
            foreach (PowerScheme scheme in ShippedSchemes())
            {
                scheme.Delete();
            }

            PowerMgmtWrapper wrapper = Start();

            Assert.All(ShippedSchemes(), scheme => Assert.True(scheme.Exists()));
            // The created Game scheme must carry a normal video brightness of 100.
            Assert.Equal(100u, ReadValue(SchemeId(PowerPlan.Game), PowrProf.SUB_VIDEO, PowrProf.VIDEO_NORMAL_LEVEL));
            Assert.Equal(PowerPlan.Game, wrapper.CurrentPowerPlan);
            Assert.Equal(SchemeId(PowerPlan.Game), ActiveScheme());
            Assert.True(File.Exists(PowerMgmtOf(wrapper).configFileName));
            // A fresh APCStatistics and TaskScheduler are built here only to read their file
            // names.
            Assert.True(File.Exists(new APCStatistics(0, 0, 0, 0, 0).logFileName));
            Assert.True(File.Exists(new TaskScheduler().schedulerFileName));
        }

        [Fact]
        public void InitializeAgain_AppliesTheSavedPlanAndPowerButtonAndTheSchedulerHibernates()
        {
            PowerMgmtWrapper first = Start();
            Assert.True(first.ApplyPowerPlan(PowerPlan.Web));
            Assert.True(first.ApplyPowerButtonAction(true));
            // Windows changed meanwhile: another scheme is active and the buttons shut down.
            PwrMgmtFunc.SetCurrentScheme(PowrProf.SCHEME_BALANCED);
            foreach (PowerScheme scheme in ShippedSchemes())
            {
                PwrMgmtFunc.SetPowerButtonAction(scheme.SchemeId, POWER_BUTTON_ACTION.PowerButtonActionShutdown);
            }

            PowerMgmtWrapper wrapper = StartAgain();

            Assert.Equal(PowerPlan.Web, wrapper.CurrentPowerPlan);
            Assert.Equal(SchemeId(PowerPlan.Web), ActiveScheme());
            Assert.True(wrapper.PowerButtonAction);
            // The saved button choice is written back to the Web scheme as hibernate.
            Assert.Equal((uint)POWER_BUTTON_ACTION.PowerButtonActionHibernate, ReadValue(SchemeId(PowerPlan.Web), PowrProf.SUB_BUTTONS, PowrProf.PBUTTONACTION));
            AssertTheScheduleHibernates(wrapper);
        }

        [Fact]
        public void ApplyPowerPlan_ActivatesTheSchemeKeepsThePlanAndBooksTheOldPlansHours()
        {
            PowerMgmtWrapper wrapper = Start();
            // The pause gives the Game plan measurable time, so the switch books more than zero
            // hours to Game and none to Web.
            System.Threading.Thread.Sleep(50);

            Assert.True(wrapper.ApplyPowerPlan(PowerPlan.Web));

            Assert.Equal(SchemeId(PowerPlan.Web), ActiveScheme());
            Assert.True(wrapper.AvgPowerConsumptionList[0].HoursGame > 0);
            Assert.Equal(0, wrapper.AvgPowerConsumptionList[0].HoursWeb);
            // A new PowerMgmt reading the config file shows the plan was saved, not just held in
            // memory.
            PowerMgmt nextStart = NewPowerMgmt();
            Assert.True(nextStart.LoadConfigFile());
            Assert.Equal(PowerPlan.Web, nextStart.CurrentPlan);
        }

        [Fact]
        public void AvgPowerConsumptionList_GivesHoursCarbonAndRatiosOfThePlansUsed()
        {
            PowerMgmtWrapper wrapper = Start();
            System.Threading.Thread.Sleep(50);
            wrapper.ApplyPowerPlan(PowerPlan.Office);
            System.Threading.Thread.Sleep(50);
            wrapper.ApplyPowerPlan(PowerPlan.Game);

            AvgPowerConsumption month = wrapper.AvgPowerConsumptionList[0];
            double hours = month.HoursGame + month.HoursOffice;
            Assert.True(month.HoursGame > 0 && month.HoursOffice > 0);
            // Carbon weights Game hours by 45 and Office hours by 25, sums them and divides by
            // 1000 before the factor. For example, 0.1 Game and 0.2 Office hours give 4.5 + 5 =
            // 9.5, then 0.0095 times the factor.
            Assert.Equal((month.HoursGame * 45 + month.HoursOffice * 25) / 1000 * AvgPowerConsumption.CarbonEmissionFactor, month.CarbonEmissions, 9);
            // Savings count only Office hours, at 20 each, the gap between Game's 45 and Office's
            // 25.
            Assert.Equal(month.HoursOffice * 20 / 1000 * AvgPowerConsumption.CarbonEmissionFactor, month.CarbonEmissionsReduced, 9);
            // Ratios are percentages of this month's booked hours, so Game and Office add to 100
            // and the unused Web plan gives 0.
            Assert.Equal(month.HoursOffice / hours * 100, month.officePlanRatio, 9);
            Assert.Equal(100, month.gamePlanRatio + month.officePlanRatio, 9);
            Assert.Equal(0, month.webPlanRatio);
        }

        [Fact]
        public void PlanSettingsOnWindows7_ReachWindowsAndTheFile()
        {
            PowerMgmtWrapper wrapper = Start();
            Assert.True(wrapper.ApplyPowerPlan(PowerPlan.UserDefine));
            PowerPlanSettings settings = new PowerPlanSettings();
            Assert.True(wrapper.GetPowerPlanSettings(PowerPlan.UserDefine, ref settings));
            // The user-defined plan starts with a normal brightness of 75.
            Assert.Equal(75, settings.normalBrightness);

            PowerPlanSettings edited = new PowerPlanSettings
            {
                displayOffTime = TimeSpan.FromMinutes(7),
                diskOffTime = TimeSpan.FromMinutes(9),
                standByTime = TimeSpan.FromMinutes(11),
                hibernateTime = TimeSpan.FromMinutes(13),
                monitorIdleTime = TimeSpan.FromMinutes(2),
                normalBrightness = 55,
                idleBrightness = 20,
                maxProcessorState = 90,
                minProcessorState = 10,
            };
            Assert.True(wrapper.SetPowerPlanSettings(PowerPlan.UserDefine, edited));

            Guid userDefined = SchemeId(PowerPlan.UserDefine);
            // Minutes reach Windows as seconds, so 7 minutes reads back as 420.
            Assert.Equal(7 * 60u, ReadValue(userDefined, PowrProf.SUB_VIDEO, PowrProf.VIDEO_POWERDOWN_TIMEOUT));
            Assert.Equal(55u, ReadValue(userDefined, PowrProf.SUB_VIDEO, PowrProf.VIDEO_NORMAL_LEVEL));
            Assert.Equal(0u, ReadValue(userDefined, PowrProf.NO_SUBGROUP_GUID, PowrProf.CONSOLELOCK));
            // The plan in use is made active again, so Windows puts the new values into effect.
            Assert.Equal(userDefined, ActiveScheme());
            Assert.Equal(0, stub_active_scheme_pending());
            // Index 4 of the saved user schemes must carry the edited hibernate time and idle
            // brightness.
            PowerPlanSettings saved = ((PowerScheme)UserSchemes()[4]).PlanSettings;
            Assert.Equal(TimeSpan.FromMinutes(13), saved.hibernateTime);
            Assert.Equal(20, saved.idleBrightness);

            // The slider's preview.
            Assert.True(wrapper.AdjustMonitorBrightness(40));
            Assert.Equal(40u, Brightness());
        }

        [Fact]
        public void PlanSettingsOnXP_WriteOnlyTheEditablePlan()
        {
            // Windows version 5.1 plus the XP predefined file put the wrapper on its XP scheme
            // code.
            stub_set_version(5, 1);
            PowerMgmtWrapper wrapper = Start("PredefinedPowerSchemeForWinXP.xml");
            XP.PowerPlanSettings settings = new XP.PowerPlanSettings();
            Assert.True(wrapper.GetPowerPlanSettings(PowerPlan.UserDefine, ref settings));
            // The editable XP plan starts with adaptive processor throttling.
            Assert.Equal(PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_ADAPTIVE, settings.processorState);

            XP.PowerPlanSettings edited = new XP.PowerPlanSettings
            {
                displayOffTime = TimeSpan.FromMinutes(12),
                diskOffTime = TimeSpan.FromMinutes(25),
                standByTime = TimeSpan.FromMinutes(40),
                hibernateTime = TimeSpan.FromMinutes(90),
                processorState = PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_MINIMUM,
            };
            Assert.True(wrapper.SetPowerPlanSettings(PowerPlan.UserDefine, edited));
            // On XP only the user-defined plan accepts edits; the Game plan refuses them with
            // false.
            Assert.False(wrapper.SetPowerPlanSettings(PowerPlan.Game, edited));

            XP.Win32.POWER_POLICY policy = new XP.Win32.POWER_POLICY();
            Assert.True(XP.Win32.PowrProf.ReadPwrScheme(24, ref policy));
            // The scheme read with id 24 holds the edits in seconds: 12 minutes of display time as
            // 720 and 90 minutes of hibernate time as 5400.
            Assert.Equal(12 * 60u, policy.user.VideoTimeoutAc);
            Assert.Equal(90 * 60u, policy.mach.DozeS4TimeoutDc);
            XP.Win32.MACHINE_PROCESSOR_POWER_POLICY processorPolicy = new XP.Win32.MACHINE_PROCESSOR_POWER_POLICY();
            Assert.True(XP.Win32.PowrProf.ReadProcessorPwrScheme(24, ref processorPolicy));
            // The processor state goes through the separate processor policy, as the byte value of
            // the throttle enum.
            Assert.Equal((byte)PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_MINIMUM, processorPolicy.ProcessorPolicyAc.DynamicThrottle);
            Assert.True(XP.Win32.PowrProf.ReadPwrScheme(20, ref policy));
            // The scheme read with id 20 keeps its 30-minute display time, so nothing else was
            // written.
            Assert.Equal(30 * 60u, policy.user.VideoTimeoutAc);

            IPowerScheme[] saved = UserSchemes();
            // In the saved file, index 4 has the edit and index 0 keeps its 30 minutes.
            Assert.Equal(TimeSpan.FromMinutes(12), ((XP.PowerScheme)saved[4]).PlanSettings.displayOffTime);
            Assert.Equal(TimeSpan.FromMinutes(30), ((XP.PowerScheme)saved[0]).PlanSettings.displayOffTime);
        }

        [Fact]
        public void ApplyPowerButtonAction_SetsEverySchemesButton()
        {
            PowerMgmtWrapper wrapper = Start();

            // On Windows 7 the button is stored per scheme, so both hibernate and shutdown must
            // reach every shipped scheme.
            Assert.True(wrapper.ApplyPowerButtonAction(true));
            Assert.True(wrapper.PowerButtonAction);
            Assert.All(ShippedSchemes(), scheme => Assert.Equal((uint)POWER_BUTTON_ACTION.PowerButtonActionHibernate,
                ReadValue(scheme.SchemeId, PowrProf.SUB_BUTTONS, PowrProf.PBUTTONACTION)));

            Assert.True(wrapper.ApplyPowerButtonAction(false));
            Assert.All(ShippedSchemes(), scheme => Assert.Equal((uint)POWER_BUTTON_ACTION.PowerButtonActionShutdown,
                ReadValue(scheme.SchemeId, PowrProf.SUB_BUTTONS, PowrProf.PBUTTONACTION)));
        }

        [Fact]
        public void ApplyPowerButtonActionOnXP_SetsTheGlobalButton()
        {
            stub_set_version(5, 1);
            PowerMgmtWrapper wrapper = Start("PredefinedPowerSchemeForWinXP.xml");

            // XP keeps one global button action. The wrapper also saves the choice as the text
            // True in the PowerButtonAction element of its config file.
            Assert.True(wrapper.ApplyPowerButtonAction(true));

            XP.Win32.GLOBAL_POWER_POLICY globalPolicy = new XP.Win32.GLOBAL_POWER_POLICY();
            Assert.True(XP.Win32.PowrProf.ReadGlobalPwrPolicy(ref globalPolicy));
            Assert.Equal(XP.Win32.POWER_ACTION.PowerActionHibernate, globalPolicy.user.PowerButtonAc.Action);
            XmlDocument config = new XmlDocument();
            config.Load(PowerMgmtOf(wrapper).configFileName);
            Assert.Equal("True", config.DocumentElement["PowerButtonAction"].InnerText);
        }

        [Fact]
        public void ApplyTaskPlan_ShutsDownOrHibernatesWhenDue()
        {
            PowerMgmtWrapper wrapper = Start();
            // Two and a half seconds on, so two one-second ticks fall within the last two seconds.
            TimeFrequency once = new TimeFrequency { dateFrequency = DateFrequency.OneTime, dateTime = DateTime.Now.AddSeconds(2.5) };
            uint flags;
            // Exit requests are counted first, so the check looks for exactly one more.
            uint shutdowns = stub_exit_requests(out flags);

            Assert.True(wrapper.ApplyTaskPlan(true, once, false, TimeSpan.Zero));
            // For a one-time plan, NextShutdownTime gives the scheduled moment unchanged.
            Assert.Equal(once.dateTime, wrapper.NextShutdownTime);
            Assert.True(Eventually(() => stub_exit_requests(out flags) > shutdowns));
            // The flags captured with the new exit request must be 1.
            Assert.Equal(1u, flags);
            // Only once.
            System.Threading.Thread.Sleep(2000);
            // Two further seconds with no new request show the one-time plan is not repeated.
            Assert.Equal(shutdowns + 1, stub_exit_requests(out flags));

            // With the button set to hibernate, the scheduled shutdown must become a hibernation.
            Assert.True(wrapper.ApplyPowerButtonAction(true));
            AssertTheScheduleHibernates(wrapper);
        }

        /// <summary>Schedules a shutdown two seconds on; the scheduler must hibernate instead.</summary>
        private static void AssertTheScheduleHibernates(PowerMgmtWrapper wrapper)
        {
            int hibernate;
            // Suspend requests are counted first; the hibernate value captured with the new
            // request must be 1.
            uint suspends = stub_suspend_requests(out hibernate);
            TimeFrequency once = new TimeFrequency { dateFrequency = DateFrequency.OneTime, dateTime = DateTime.Now.AddSeconds(2) };
            Assert.True(wrapper.ApplyTaskPlan(true, once, false, TimeSpan.Zero));
            Assert.True(Eventually(() => stub_suspend_requests(out hibernate) > suspends));
            Assert.Equal(1, hibernate);
        }

        [Fact]
        public void ApplyTaskPlan_RaisesTheReminderAheadOfTheShutdown()
        {
            PowerMgmtWrapper wrapper = Start();
            TimeFrequency once = new TimeFrequency { dateFrequency = DateFrequency.OneTime, dateTime = DateTime.Now.AddSeconds(65) };

            Assert.True(wrapper.ApplyTaskPlan(true, once, true, TimeSpan.FromMinutes(1)));

            // Due five seconds from now, a minute before the shutdown.
            System.Threading.Thread.Sleep(1500);
            // At 1.5 seconds the reminder is not yet due, so the flag must still be false.
            Assert.False(wrapper.DoReminder);
            Assert.True(Eventually(() => wrapper.DoReminder));
            // Cleared by the reader, it is not raised again for the same shutdown.
            wrapper.DoReminder = false;
            System.Threading.Thread.Sleep(1500);
            Assert.False(wrapper.DoReminder);
            // A fresh scheduler loading the file finds the plan still active with the reminder on.
            TaskScheduler saved = new TaskScheduler();
            Assert.True(saved.LoadSchedulerFile());
            Assert.True(saved.Active && saved.Reminder);
        }

        [Fact]
        public void ProcessUsage_IsTheBusyShareOfCpuTime()
        {
            PowerMgmtWrapper wrapper = Start();
            // The first reading may cover any span, so only its range is checked; the second
            // follows 300 ms of near idle.
            int first = wrapper.ProcessUsage;
            System.Threading.Thread.Sleep(300);
            int idle = wrapper.ProcessUsage;
            // A thread of its own for each core, not the pool, which may be slow to add threads.
            System.Threading.Thread[] cores = Enumerable.Range(0, Environment.ProcessorCount).Select(core => new System.Threading.Thread(() =>
            {
                Stopwatch busy = Stopwatch.StartNew();
                // Spins without yielding for 300 ms so one core stays fully busy.
                while (busy.ElapsedMilliseconds < 300)
                {
                }
            })).ToArray();
            Array.ForEach(cores, thread => thread.Start());
            Array.ForEach(cores, thread => thread.Join());
            int usage = wrapper.ProcessUsage;

            Assert.InRange(first, 0, 100);
            // With every core busy, usage must reach at least 50 and be no lower than the idle
            // reading.
            Assert.InRange(usage, 50, 100);
            Assert.True(usage >= idle, usage + " busy, " + idle + " idle");
        }

        [Fact]
        public void IdleDimming_DimsAfterThePlansIdleTimeAndInputRestores()
        {
            PowerMgmtWrapper wrapper = Start();
            // Starting at 90 makes both the dim to 70 and the restore to 90 visible.
            Assert.True(wrapper.AdjustMonitorBrightness(90));

            // The Game plan dims to 70 after ten idle minutes.
            stub_user_input(11 * 60);
            Assert.True(Eventually(() => Brightness() == 70));

            Assert.True(Eventually(() =>
            {
                // Input time 0 is set inside the check, so each attempt reports fresh input until
                // brightness is back at 90.
                stub_user_input(0);
                return Brightness() == 90;
            }));
        }

        [Fact]
        public void RestoreDefaultPlan_ReturnsToBalancedAndDeletesTheSchemes()
        {
            Start();

            PowerMgmtWrapper uninstaller = new PowerMgmtWrapper();
            // A second wrapper, its monitor stopped, restores the default plan. With true, the
            // shipped schemes must also be gone afterwards.
            StopMonitor(PowerMgmtOf(uninstaller));
            uninstaller.RestoreDefaultPlan(true);

            Assert.Equal(PowrProf.SCHEME_BALANCED, ActiveScheme());
            Assert.All(ShippedSchemes(), scheme => Assert.False(scheme.Exists()));
        }

        [Theory]
        [InlineData("9")]
        [InlineData("0")]
        public void LoadUserDefinedScheme_RefusesAnUnknownOrUndefinedType(string type)
        {
            Start();
            PowerMgmt powerMgmt = NewPowerMgmt();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(powerMgmt.userDefinedSchemeFileName);
            // The third child's Type attribute takes the theory's value; both 9 and 0 must make
            // loading fail.
            xmlDoc.DocumentElement.ChildNodes[2].Attributes["Type"].Value = type;
            xmlDoc.Save(powerMgmt.userDefinedSchemeFileName);

            Assert.False(powerMgmt.LoadUserDefinedScheme());
        }
    }
}
