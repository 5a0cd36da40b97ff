using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.Common.Win32;
using Valravia.PowerManagement.PowerSchemeForWin7.Win32;

namespace Valravia.PowerManagement.Tests
{
    /// <summary>
    /// The stand-in's own calls, for what Windows gives no call to read back or to cause, and
    /// the start of the program's back end on it.
    /// </summary>
    public abstract class WindowsStandIn : IDisposable
    {
        [DllImport("user32.dll")]
        protected static extern uint stub_exit_requests(out uint lastFlags);

        [DllImport("powrprof.dll")]
        protected static extern uint stub_suspend_requests(out int lastHibernate);

        [DllImport("powrprof.dll")]
        protected static extern int stub_active_scheme_pending();

        [DllImport("user32.dll")]
        protected static extern void stub_user_input(uint secondsAgo);

        [DllImport("kernel32.dll")]
        protected static extern void stub_set_version(uint major, uint minor);

        private readonly List<PowerMgmtWrapper> started = new List<PowerMgmtWrapper>();

        /// <summary>
        /// Starts the back end as the program does, from a user scheme file copied from the
        /// shipped predefined one, with no other user file.
        /// </summary>
        protected PowerMgmtWrapper Start(string predefinedFile = "PredefinedPowerSchemeForWin7.xml")
        {
            PowerMgmt files = NewPowerMgmt();
            foreach (string file in new[] { files.userDefinedSchemeFileName, files.configFileName,
                new TaskScheduler().schedulerFileName, new APCStatistics(0, 0, 0, 0, 0).logFileName })
            {
                File.Delete(file);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(files.userDefinedSchemeFileName));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resource", predefinedFile), files.userDefinedSchemeFileName);
            return StartAgain();
        }

        /// <summary>Starts the back end again, from the user files that an earlier start left.</summary>
        protected PowerMgmtWrapper StartAgain()
        {
            PowerMgmtWrapper wrapper = new PowerMgmtWrapper();
            started.Add(wrapper);
            if (!wrapper.Initialize())
            {
                throw new InvalidOperationException("Initialize failed");
            }
            return wrapper;
        }

        /// <summary>The user's schemes as the scheme file holds them now.</summary>
        protected static IPowerScheme[] UserSchemes()
        {
            PowerMgmt powerMgmt = NewPowerMgmt();
            if (!powerMgmt.LoadUserDefinedScheme())
            {
                throw new InvalidOperationException("LoadUserDefinedScheme failed");
            }
            return powerMgmt.userDefinedSchemeList;
        }

        /// <summary>A PowerMgmt for reading or changing the user files, with its dimming timer stopped.</summary>
        protected static PowerMgmt NewPowerMgmt()
        {
            PowerMgmt powerMgmt = new PowerMgmt();
            StopMonitor(powerMgmt);
            return powerMgmt;
        }

        protected static PowerMgmt PowerMgmtOf(PowerMgmtWrapper wrapper)
        {
            return (PowerMgmt)typeof(PowerMgmtWrapper).GetField("powerMgmt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
        }

        /// <summary>The Windows 7 schemes as the shipped predefined file holds them.</summary>
        protected static PowerSchemeForWin7.PowerScheme[] ShippedSchemes()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(AppContext.BaseDirectory, "Resource", "PredefinedPowerSchemeForWin7.xml"));
            List<PowerSchemeForWin7.PowerScheme> schemes = new List<PowerSchemeForWin7.PowerScheme>();
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                PowerSchemeForWin7.PowerScheme scheme = new PowerSchemeForWin7.PowerScheme();
                scheme.Load(node);
                schemes.Add(scheme);
            }
            return schemes.ToArray();
        }

        protected static Guid ActiveScheme()
        {
            IntPtr guid;
            if (PowrProf.PowerGetActiveScheme(IntPtr.Zero, out guid) != PowrProf.ERROR_SUCCESS)
            {
                throw new InvalidOperationException("PowerGetActiveScheme failed");
            }
            return Marshal.PtrToStructure<Guid>(guid);
        }

        protected static uint ReadValue(Guid scheme, Guid subgroup, Guid setting)
        {
            uint value;
            if (PowrProf.PowerReadACValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, out value) != PowrProf.ERROR_SUCCESS)
            {
                throw new InvalidOperationException("PowerReadACValueIndex failed");
            }
            return value;
        }

        protected static uint Brightness()
        {
            IntPtr monitor = MonitorProf.MonitorFromWindow(IntPtr.Zero, 1);
            IntPtr physicalMonitors = Marshal.AllocHGlobal(Marshal.SizeOf<PHYSICAL_MONITOR>());
            try
            {
                uint minimum = 0, current = 0, maximum = 0;
                if (!MonitorProf.GetPhysicalMonitorsFromHMONITOR(monitor, 1, physicalMonitors)
                    || !MonitorProf.GetMonitorBrightness(Marshal.PtrToStructure<PHYSICAL_MONITOR>(physicalMonitors).hPhysicalMonitor, ref minimum, ref current, ref maximum))
                {
                    throw new InvalidOperationException("GetMonitorBrightness failed");
                }
                return current;
            }
            finally
            {
                Marshal.FreeHGlobal(physicalMonitors);
            }
        }

        /// <summary>Waits up to five seconds for the program's one-second timers.</summary>
        protected static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Each PowerMgmt on Windows 7 dims the screen from its own timer; only the test's own
        /// may run, or one started earlier would answer for another plan.
        /// </summary>
        protected static void StopMonitor(PowerMgmt powerMgmt)
        {
            object monitor = typeof(PowerMgmt).GetField("brightnessMonitor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(powerMgmt);
            ((IDisposable)monitor)?.Dispose();
        }

        public void Dispose()
        {
            foreach (PowerMgmtWrapper wrapper in started)
            {
                wrapper.ApplyTaskPlan(false);
                StopMonitor(PowerMgmtOf(wrapper));
            }
            stub_user_input(0);
            stub_set_version(6, 1);
        }
    }
}
