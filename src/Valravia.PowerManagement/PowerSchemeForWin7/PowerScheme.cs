using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;

namespace Valravia.PowerManagement.PowerSchemeForWin7
{
    /// <summary>
    /// A Windows 7 scheme of the program's, known to Windows by its fixed GUID.
    /// </summary>
    public class PowerScheme : PowerSchemeBase
    {
        private Guid schemeId;
        private PowerPlanSettings planSettings = new PowerPlanSettings();

        public Guid SchemeId
        {
            get { return schemeId; }
        }

        public PowerPlanSettings PlanSettings
        {
            get { return planSettings; }
            set { planSettings = value; }
        }

        protected override string[] SettingElementNames
        {
            get
            {
                return new string[] { "DisplayOffTime", "DiskOffTime", "StandByTime", "HibernateTime", "MonitorIdleTime",
                    "NormalBrightness", "IdleBrightness", "MaxProcessorState", "MinProcessorState", "RequirePassword" };
            }
        }

        protected override string SchemeIdText
        {
            get { return schemeId.ToString(); }
            set { schemeId = new Guid(value); }
        }

        protected override void LoadSettings(XmlNode node)
        {
            PowerPlanSettings settings = new PowerPlanSettings();
            settings.displayOffTime = GetMinutes(node, "DisplayOffTime");
            settings.diskOffTime = GetMinutes(node, "DiskOffTime");
            settings.standByTime = GetMinutes(node, "StandByTime");
            settings.hibernateTime = GetMinutes(node, "HibernateTime");
            settings.monitorIdleTime = GetMinutes(node, "MonitorIdleTime");
            settings.normalBrightness = int.Parse(GetValue(node, "NormalBrightness"));
            settings.idleBrightness = int.Parse(GetValue(node, "IdleBrightness"));
            settings.maxProcessorState = int.Parse(GetValue(node, "MaxProcessorState"));
            settings.minProcessorState = int.Parse(GetValue(node, "MinProcessorState"));
            settings.requirePassword = bool.Parse(GetValue(node, "RequirePassword"));
            planSettings = settings;
        }

        protected override void SaveSettings(XmlNode node)
        {
            SetMinutes(node, "DisplayOffTime", planSettings.displayOffTime);
            SetMinutes(node, "DiskOffTime", planSettings.diskOffTime);
            SetMinutes(node, "StandByTime", planSettings.standByTime);
            SetMinutes(node, "HibernateTime", planSettings.hibernateTime);
            SetMinutes(node, "MonitorIdleTime", planSettings.monitorIdleTime);
            SetValue(node, "NormalBrightness", planSettings.normalBrightness);
            SetValue(node, "IdleBrightness", planSettings.idleBrightness);
            SetValue(node, "MaxProcessorState", planSettings.maxProcessorState);
            SetValue(node, "MinProcessorState", planSettings.minProcessorState);
            SetValue(node, "RequirePassword", planSettings.requirePassword);
        }

        public override bool Exists()
        {
            uint size = 0;
            return PowrProf.PowerReadFriendlyName(IntPtr.Zero, ref schemeId, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref size) == PowrProf.ERROR_SUCCESS;
        }

        /// <summary>
        /// Copies Windows' Balanced scheme under this scheme's GUID.
        /// </summary>
        public override bool Create()
        {
            Guid balanced = PowrProf.SCHEME_BALANCED;
            IntPtr destination = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
            try
            {
                Marshal.StructureToPtr(schemeId, destination, false);
                return PowrProf.PowerDuplicateScheme(IntPtr.Zero, ref balanced, ref destination) == PowrProf.ERROR_SUCCESS;
            }
            finally
            {
                Marshal.FreeHGlobal(destination);
            }
        }

        /// <summary>
        /// Writes the name and the settings that Windows keeps into the scheme, on mains and on
        /// battery alike.
        /// </summary>
        public override bool Write()
        {
            byte[] friendlyName = Encoding.Unicode.GetBytes(name + "\0");
            if (PowrProf.PowerWriteFriendlyName(IntPtr.Zero, ref schemeId, IntPtr.Zero, IntPtr.Zero, friendlyName, (uint)friendlyName.Length) != PowrProf.ERROR_SUCCESS)
            {
                return false;
            }
            return PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_VIDEO, PowrProf.VIDEO_POWERDOWN_TIMEOUT, (uint)planSettings.displayOffTime.TotalSeconds)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_DISK, PowrProf.DISK_POWERDOWN_TIMEOUT, (uint)planSettings.diskOffTime.TotalSeconds)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_SLEEP, PowrProf.STANDBY_TIMEOUT, (uint)planSettings.standByTime.TotalSeconds)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_SLEEP, PowrProf.HIBERNATE_TIMEOUT, (uint)planSettings.hibernateTime.TotalSeconds)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_VIDEO, PowrProf.VIDEO_NORMAL_LEVEL, (uint)planSettings.normalBrightness)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_PROCESSOR, PowrProf.PROCESSOR_THROTTLE_MAXIMUM, (uint)planSettings.maxProcessorState)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.SUB_PROCESSOR, PowrProf.PROCESSOR_THROTTLE_MINIMUM, (uint)planSettings.minProcessorState)
                && PwrMgmtFunc.WriteValue(schemeId, PowrProf.NO_SUBGROUP_GUID, PowrProf.CONSOLELOCK, planSettings.requirePassword ? 1u : 0u);
        }

        public override bool Apply()
        {
            return PwrMgmtFunc.SetCurrentScheme(schemeId);
        }

        public override bool Delete()
        {
            return PowrProf.PowerDeleteScheme(IntPtr.Zero, ref schemeId) == PowrProf.ERROR_SUCCESS;
        }

        /// <summary>
        /// Reads back whether Windows asks for a password on wake-up in this scheme.
        /// </summary>
        public override bool ReadRequirePassword()
        {
            Guid subgroup = PowrProf.NO_SUBGROUP_GUID;
            Guid setting = PowrProf.CONSOLELOCK;
            uint value;
            if (PowrProf.PowerReadACValueIndex(IntPtr.Zero, ref schemeId, ref subgroup, ref setting, out value) != PowrProf.ERROR_SUCCESS)
            {
                return false;
            }
            planSettings.requirePassword = value != 0;
            return true;
        }
    }
}
