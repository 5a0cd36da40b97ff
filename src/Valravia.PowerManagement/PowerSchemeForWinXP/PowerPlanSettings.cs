using System;
using Valravia.PowerManagement.Common;

namespace Valravia.PowerManagement.PowerSchemeForWinXP
{
    /// <summary>
    /// An XP plan's settings.
    /// </summary>
    public class PowerPlanSettings
    {
        public TimeSpan displayOffTime;
        public TimeSpan diskOffTime;
        public TimeSpan standByTime;
        public TimeSpan hibernateTime;
        public bool requirePassword;
        public PROCESSOR_THROTTLE processorState;
    }
}
