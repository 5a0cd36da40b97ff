using System;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;

namespace Valravia.PowerManagement.PowerSchemeForWin7
{
    public static class PwrMgmtFunc
    {
        public static bool HibernateEnabled()
        {
            return PowrProf.IsPwrHibernateAllowed();
        }

        /// <summary>
        /// Sets what the power button does in the given scheme, on mains and on battery.
        /// </summary>
        public static bool SetPowerButtonAction(Guid schemeId, POWER_BUTTON_ACTION action)
        {
            Guid subgroup = PowrProf.SUB_BUTTONS;
            Guid setting = PowrProf.PBUTTONACTION;
            return PowrProf.PowerWriteACValueIndex(IntPtr.Zero, ref schemeId, ref subgroup, ref setting, (uint)action) == PowrProf.ERROR_SUCCESS
                && PowrProf.PowerWriteDCValueIndex(IntPtr.Zero, ref schemeId, ref subgroup, ref setting, (uint)action) == PowrProf.ERROR_SUCCESS;
        }

        public static bool SetCurrentScheme(Guid schemeId)
        {
            return PowrProf.PowerSetActiveScheme(IntPtr.Zero, ref schemeId) == PowrProf.ERROR_SUCCESS;
        }
    }
}
