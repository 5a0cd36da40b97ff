using System;

namespace Valravia.PowerManagement.PowerSchemeForWin7
{
    /// <summary>
    /// A Windows 7 plan's settings. Brightness and processor states are percentages; the idle
    /// brightness and monitor idle time drive the program's own dimming.
    /// </summary>
    public class PowerPlanSettings
    {
        public TimeSpan displayOffTime;
        public TimeSpan diskOffTime;
        public TimeSpan standByTime;
        public TimeSpan hibernateTime;
        public TimeSpan monitorIdleTime;
        public int normalBrightness;
        public int idleBrightness;
        public int maxProcessorState;
        public int minProcessorState;
        public bool requirePassword;
    }
}
