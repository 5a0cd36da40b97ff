using System;

namespace Valravia.PowerManagement
{
    /// <summary>
    /// What the front end calls on the back end (App.wrapper); PowerMgmtWrapper implements it.
    /// </summary>
    public interface IPowerMgmt
    {
        DateTime NextShutdownTime { get; }
        PowerPlan CurrentPowerPlan { get; }
        AvgPowerConsumption[] AvgPowerConsumptionList { get; }
        int ProcessUsage { get; }
        bool PowerButtonAction { get; }
        bool RegularShutdown { get; }
        TimeFrequency ShutdownFrequency { get; }
        bool Reminder { get; }
        TimeSpan ReminderTimeSpan { get; }
        bool DoReminder { get; set; }
        int minBrightness { get; }
        int maxBrightness { get; }

        bool Initialize();
        bool IsAdmin();
        int GetPowerConsumptionRatio(PowerPlan plan);
        bool GetPowerPlanSettings(PowerPlan plan, ref PowerSchemeForWinXP.PowerPlanSettings settings);
        bool GetPowerPlanSettings(PowerPlan plan, ref PowerSchemeForWin7.PowerPlanSettings settings);
        bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWinXP.PowerPlanSettings settings);
        bool SetPowerPlanSettings(PowerPlan plan, PowerSchemeForWin7.PowerPlanSettings settings);
        bool ApplyPowerPlan(PowerPlan plan);
        bool OpenHelpFile();
        bool AdjustMonitorBrightness(int brightness);
        bool ApplyPowerButtonAction(bool isHibernate);
        bool ApplyTaskPlan(bool regularShutdown);
        bool ApplyTaskPlan(bool regularShutdown, TimeFrequency shutdownFrequency, bool reminder, TimeSpan reminderTimeSpan);
    }
}
