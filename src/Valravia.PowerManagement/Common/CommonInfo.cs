using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Valravia.PowerManagement.Common.Win32;

namespace Valravia.PowerManagement.Common
{
    /// <summary>
    /// Facts about the system the program runs on, and the user who runs it.
    /// </summary>
    public static class CommonInfo
    {
        private static ulong lastIdleTime;
        private static ulong lastBusyTime;

        public static WinVersion OSVersion
        {
            get
            {
                OSVERSIONINFO info = new OSVERSIONINFO();
                info.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFO));
                if (!SystemProf.GetVersionEx(ref info))
                {
                    return WinVersion.Other;
                }
                if (info.dwMajorVersion == 5 && info.dwMinorVersion == 1)
                {
                    return WinVersion.WinXP;
                }
                if (info.dwMajorVersion == 6 && info.dwMinorVersion == 1)
                {
                    return WinVersion.Win7;
                }
                return WinVersion.Other;
            }
        }

        /// <summary>
        /// Percentage of CPU time spent busy since the previous call (since start-up on the
        /// first). Windows counts idle time inside kernel time.
        /// </summary>
        public static int GetProcessorUsage()
        {
            Win32.FILETIME idle, kernel, user;
            if (!SystemProf.GetSystemTimes(out idle, out kernel, out user))
            {
                return 0;
            }
            ulong idleTime = idle.Value;
            ulong busyTime = kernel.Value + user.Value - idle.Value;
            ulong idleDelta = idleTime - lastIdleTime;
            ulong busyDelta = busyTime - lastBusyTime;
            lastIdleTime = idleTime;
            lastBusyTime = busyTime;
            if (idleDelta + busyDelta == 0)
            {
                return 0;
            }
            return (int)(busyDelta * 100 / (idleDelta + busyDelta));
        }

        /// <summary>
        /// Whether the user belongs to the Administrators group.
        /// </summary>
        public static bool IsAdmin()
        {
            uint size = 68;
            byte[] sid = new byte[size];
            bool isMember;
            if (!SystemProf.CreateWellKnownSid(SystemProf.WinBuiltinAdministratorsSid, IntPtr.Zero, sid, ref size))
            {
                return false;
            }
            return SystemProf.CheckTokenMembership(IntPtr.Zero, sid, out isMember) && isMember;
        }

        /// <summary>
        /// Whether User Account Control is switched on.
        /// </summary>
        public static bool IsUACEnable()
        {
            uint type, enableLUA, size = sizeof(uint);
            int result = SystemProf.RegGetValue(SystemProf.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System",
                "EnableLUA", SystemProf.RRF_RT_REG_DWORD, out type, out enableLUA, ref size);
            return result == 0 && enableLUA != 0;
        }

        /// <summary>
        /// Whether the program runs in a user's interactive session rather than as a service.
        /// </summary>
        public static bool IsUserMode()
        {
            return Environment.UserInteractive;
        }

        /// <summary>
        /// Closes the other running copies of this program: the processes started from the same
        /// executable as this one.
        /// </summary>
        public static void CloseOtherApps()
        {
            Assembly program = Assembly.GetEntryAssembly();
            if (program == null)
            {
                return;
            }
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                try
                {
                    if (process.Id != current.Id
                        && string.Equals(process.MainModule.FileName, program.Location, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                    }
                }
                catch (SystemException)
                {
                    DebugLogger.WriteLine("[ERROR]Failed to close another copy of the program!");
                }
            }
        }
    }
}
