/*
 * Wraps XP powrprof calls: it checks whether hibernation is allowed, activates a scheme by its
 * numeric id, and sets the power button action. For the button it reads the global policy, changes
 * it and writes it back, and it returns false early if the read fails.
 */
using System;
using Valravia.PowerManagement.PowerSchemeForWinXP.Win32;

namespace Valravia.PowerManagement.PowerSchemeForWinXP
{
    public static class PwrMgmtFunc
    {
        public static bool HibernateEnabled()
        {
            return PowrProf.IsPwrHibernateAllowed();
        }

        /// <summary>
        /// XP keeps the power button action in the global policy, so it holds for every scheme.
        /// </summary>
        public static bool SetPowerButtonAction(POWER_ACTION action)
        {
            GLOBAL_POWER_POLICY globalPolicy = new GLOBAL_POWER_POLICY();
            if (!PowrProf.ReadGlobalPwrPolicy(ref globalPolicy))
            {
                return false;
            }
            // AC and DC both get the action, so it is the same on mains and on battery.
            globalPolicy.user.PowerButtonAc.Action = action;
            globalPolicy.user.PowerButtonDc.Action = action;
            return PowrProf.WriteGlobalPwrPolicy(ref globalPolicy);
        }

        public static bool SetCurrentScheme(uint schemeId)
        {
            return PowrProf.SetActivePwrScheme(schemeId, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
