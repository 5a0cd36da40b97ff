/*
 * P/Invoke entry points into powrprof.dll for XP power schemes. They read, write, delete and
 * activate numbered schemes, and handle the global policy shared by every scheme, per-scheme
 * processor policies and the hibernation check. Callers usually read a record, change fields and
 * write it back whole, as SetPowerButtonAction does with the global policy.
 */
using System;
using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    /// <summary>
    /// Windows XP power scheme calls. Each returns a native BOOLEAN.
    /// </summary>
    public static class PowrProf
    {
        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool GetCurrentPowerPolicies(ref GLOBAL_POWER_POLICY globalPowerPolicy, ref POWER_POLICY powerPolicy);

        /// <summary>
        /// The IntPtr parameters let a caller pass zero instead of policy records, as
        /// SetCurrentScheme does.
        /// </summary>
        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetActivePwrScheme(uint id, IntPtr globalPowerPolicy, IntPtr powerPolicy);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadPwrScheme(uint id, ref POWER_POLICY powerPolicy);

        /// <summary>
        /// id is passed by ref, so the native call can write back the id it used. The name and
        /// description go as UTF-16 strings.
        /// </summary>
        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WritePwrScheme(ref uint id, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string description, ref POWER_POLICY powerPolicy);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool DeletePwrScheme(uint id);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadGlobalPwrPolicy(ref GLOBAL_POWER_POLICY globalPowerPolicy);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteGlobalPwrPolicy(ref GLOBAL_POWER_POLICY globalPowerPolicy);

        /// <summary>
        /// Processor policies are read and written apart from the scheme record, under the same
        /// numeric id.
        /// </summary>
        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool ReadProcessorPwrScheme(uint id, ref MACHINE_PROCESSOR_POWER_POLICY processorPowerPolicy);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WriteProcessorPwrScheme(uint id, ref MACHINE_PROCESSOR_POWER_POLICY processorPowerPolicy);

        [DllImport("powrprof.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsPwrHibernateAllowed();
    }
}
