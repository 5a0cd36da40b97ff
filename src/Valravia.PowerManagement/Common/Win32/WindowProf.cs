using System;
using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.Common.Win32
{
    public enum Flags
    {
        SW_SHOWNORMAL = 1,
    }

    /// <summary>
    /// Window calls that bring another program's window forward.
    /// </summary>
    public static class WindowProf
    {
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
