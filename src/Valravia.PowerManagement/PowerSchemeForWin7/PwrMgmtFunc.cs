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
            return WriteValue(schemeId, PowrProf.SUB_BUTTONS, PowrProf.PBUTTONACTION, (uint)action);
        }

        /// <summary>
        /// Writes one setting of a scheme, on mains and on battery alike.
        /// </summary>
        internal static bool WriteValue(Guid schemeId, Guid subgroup, Guid setting, uint value)
        {
            return PowrProf.PowerWriteACValueIndex(IntPtr.Zero, ref schemeId, ref subgroup, ref setting, value) == PowrProf.ERROR_SUCCESS
                && PowrProf.PowerWriteDCValueIndex(IntPtr.Zero, ref schemeId, ref subgroup, ref setting, value) == PowrProf.ERROR_SUCCESS;
        }

        public static bool SetCurrentScheme(Guid schemeId)
        {
            return PowrProf.PowerSetActiveScheme(IntPtr.Zero, ref schemeId) == PowrProf.ERROR_SUCCESS;
        }
    }
}
