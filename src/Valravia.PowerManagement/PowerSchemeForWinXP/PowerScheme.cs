using System;
using System.Xml;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.PowerSchemeForWinXP.Win32;

namespace Valravia.PowerManagement.PowerSchemeForWinXP
{
    /// <summary>
    /// An XP scheme of the program's, known to Windows by its fixed scheme number.
    /// </summary>
    public class PowerScheme : PowerSchemeBase
    {
        // The scheme Windows starts with, which RestoreDefaultPlan returns to.
        private const uint DefaultSchemeId = 0;

        private uint schemeId;
        private PowerPlanSettings planSettings = new PowerPlanSettings();

        public PowerPlanSettings PlanSettings
        {
            get { return planSettings; }
            set { planSettings = value; }
        }

        protected override string[] SettingElementNames
        {
            get
            {
                return new string[] { "DisplayOffTime", "DiskOffTime", "StandByTime", "HibernateTime", "RequirePassword", "ProcessorState" };
            }
        }

        protected override string SchemeIdText
        {
            get { return schemeId.ToString(); }
            set { schemeId = uint.Parse(value); }
        }

        protected override void LoadSettings(XmlNode node)
        {
            PowerPlanSettings settings = new PowerPlanSettings();
            settings.displayOffTime = GetMinutes(node, "DisplayOffTime");
            settings.diskOffTime = GetMinutes(node, "DiskOffTime");
            settings.standByTime = GetMinutes(node, "StandByTime");
            settings.hibernateTime = GetMinutes(node, "HibernateTime");
            settings.requirePassword = bool.Parse(GetValue(node, "RequirePassword"));
            settings.processorState = (PROCESSOR_THROTTLE)int.Parse(GetValue(node, "ProcessorState"));
            planSettings = settings;
        }

        protected override void SaveSettings(XmlNode node)
        {
            SetMinutes(node, "DisplayOffTime", planSettings.displayOffTime);
            SetMinutes(node, "DiskOffTime", planSettings.diskOffTime);
            SetMinutes(node, "StandByTime", planSettings.standByTime);
            SetMinutes(node, "HibernateTime", planSettings.hibernateTime);
            SetValue(node, "RequirePassword", planSettings.requirePassword);
            SetValue(node, "ProcessorState", (int)planSettings.processorState);
        }

        public override bool Exists()
        {
            POWER_POLICY policy = new POWER_POLICY();
            return PowrProf.ReadPwrScheme(schemeId, ref policy);
        }

        /// <summary>
        /// Copies Windows' default scheme under this scheme's number.
        /// </summary>
        public override bool Create()
        {
            POWER_POLICY policy = new POWER_POLICY();
            MACHINE_PROCESSOR_POWER_POLICY processorPolicy = new MACHINE_PROCESSOR_POWER_POLICY();
            return PowrProf.ReadPwrScheme(DefaultSchemeId, ref policy)
                && PowrProf.ReadProcessorPwrScheme(DefaultSchemeId, ref processorPolicy)
                && PowrProf.WritePwrScheme(ref schemeId, name, name, ref policy)
                && PowrProf.WriteProcessorPwrScheme(schemeId, ref processorPolicy);
        }

        /// <summary>
        /// Writes the timeouts (in seconds) and the processor throttle into the scheme, on mains
        /// and on battery alike. XP keeps the password on resume in its global policy.
        /// </summary>
        public override bool Write()
        {
            POWER_POLICY policy = new POWER_POLICY();
            if (!PowrProf.ReadPwrScheme(schemeId, ref policy))
            {
                return false;
            }
            policy.user.VideoTimeoutAc = policy.user.VideoTimeoutDc = (uint)planSettings.displayOffTime.TotalSeconds;
            policy.user.SpindownTimeoutAc = policy.user.SpindownTimeoutDc = (uint)planSettings.diskOffTime.TotalSeconds;
            policy.user.IdleTimeoutAc = policy.user.IdleTimeoutDc = (uint)planSettings.standByTime.TotalSeconds;
            policy.mach.DozeS4TimeoutAc = policy.mach.DozeS4TimeoutDc = (uint)planSettings.hibernateTime.TotalSeconds;
            if (!PowrProf.WritePwrScheme(ref schemeId, name, name, ref policy))
            {
                return false;
            }

            MACHINE_PROCESSOR_POWER_POLICY processorPolicy = new MACHINE_PROCESSOR_POWER_POLICY();
            if (!PowrProf.ReadProcessorPwrScheme(schemeId, ref processorPolicy))
            {
                return false;
            }
            processorPolicy.ProcessorPolicyAc.DynamicThrottle = (byte)planSettings.processorState;
            processorPolicy.ProcessorPolicyDc.DynamicThrottle = (byte)planSettings.processorState;
            if (!PowrProf.WriteProcessorPwrScheme(schemeId, ref processorPolicy))
            {
                return false;
            }

            GLOBAL_POWER_POLICY globalPolicy = new GLOBAL_POWER_POLICY();
            if (!PowrProf.ReadGlobalPwrPolicy(ref globalPolicy))
            {
                return false;
            }
            if (planSettings.requirePassword)
            {
                globalPolicy.user.GlobalFlags |= GLOBAL_USER_POWER_POLICY.EnablePasswordLogon;
            }
            else
            {
                globalPolicy.user.GlobalFlags &= ~GLOBAL_USER_POWER_POLICY.EnablePasswordLogon;
            }
            return PowrProf.WriteGlobalPwrPolicy(ref globalPolicy);
        }

        public override bool Apply()
        {
            return PwrMgmtFunc.SetCurrentScheme(schemeId);
        }

        public override bool Delete()
        {
            return PowrProf.DeletePwrScheme(schemeId);
        }

        public override bool ReadRequirePassword()
        {
            GLOBAL_POWER_POLICY globalPolicy = new GLOBAL_POWER_POLICY();
            if (!PowrProf.ReadGlobalPwrPolicy(ref globalPolicy))
            {
                return false;
            }
            planSettings.requirePassword = (globalPolicy.user.GlobalFlags & GLOBAL_USER_POWER_POLICY.EnablePasswordLogon) != 0;
            return true;
        }
    }
}
