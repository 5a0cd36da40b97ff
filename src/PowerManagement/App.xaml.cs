using System;
using System.Windows;
using Valravia.PowerManagement;

namespace PowerManagement
{
    public partial class App : Application
    {
        /// <summary>
        /// The back end, set up before any window opens.
        /// </summary>
        public static IPowerMgmt wrapper;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The help file is started by its bare name, so the working directory is the
            // executable's folder, wherever the program was started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            bool initialized;
            try
            {
                wrapper = new PowerMgmtWrapper();
                initialized = wrapper.Initialize();
            }
            catch (Exception)
            {
                initialized = false;
            }

            if (!initialized)
            {
                new Controls.MessageBox(FindResource("App_InitFailed").ToString(), FindResource("Capital_Tips").ToString(), true).ShowDialog();
                Shutdown();
                return;
            }

            new PowerManagementWindow().Show();
        }
    }
}
