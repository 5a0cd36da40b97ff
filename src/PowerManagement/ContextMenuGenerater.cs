using System;
using System.Windows;
using System.Windows.Forms;

namespace PowerManagement
{
    /// <summary>
    /// Holds the main window, the gadget and the tray icon. The icon's menu shows again whichever
    /// of the two was last shown or hidden, opens About, and exits.
    /// </summary>
    public class ContextMenuGenerater
    {
        private static ContextMenuGenerater s_Instance;

        public Window MainWindow;
        public Window Gadget;
        /// <summary>
        /// True when the main window, false when the gadget, was the last to be shown or hidden.
        /// </summary>
        public bool IsShowMainWindow;

        private NotifyIcon m_NotifyIcon = new NotifyIcon();

        public NotifyIcon NotifyIcon
        {
            get { return m_NotifyIcon; }
        }

        public static ContextMenuGenerater GetInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new ContextMenuGenerater();
            }
            return s_Instance;
        }

        private ContextMenuGenerater()
        {
            System.Windows.Application app = System.Windows.Application.Current;
            m_NotifyIcon.Icon = System.Drawing.SystemIcons.Application;
            m_NotifyIcon.ContextMenuStrip = new ContextMenuStrip();
            m_NotifyIcon.ContextMenuStrip.Items.Add(app.FindResource("Tray_Show").ToString(), null, Show_Click);
            m_NotifyIcon.ContextMenuStrip.Items.Add(app.FindResource("Tray_About").ToString(), null, About_Click);
            m_NotifyIcon.ContextMenuStrip.Items.Add(app.FindResource("Tray_Exit").ToString(), null, Exit_Click);
            // Removes the icon at once when the program ends, by either way out.
            app.Exit += delegate { m_NotifyIcon.Dispose(); };
        }

        private void Show_Click(object sender, EventArgs e)
        {
            m_NotifyIcon.Visible = false;
            Window window = IsShowMainWindow ? MainWindow : Gadget;
            window.Visibility = Visibility.Visible;
            window.Activate();
        }

        private void About_Click(object sender, EventArgs e)
        {
            new Controls.About().Show();
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // The main window closes for real only with IsRealClose set; closing it ends the
            // program (App.xaml: ShutdownMode).
            PowerManagementWindow.IsRealClose = true;
            MainWindow.Close();
        }
    }
}
