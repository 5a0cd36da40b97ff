/*
 * Dialog window that shows a title and description and returns true through OK or false through
 * the give-up button. A non-zero countdown starts a one-second DispatcherTimer in the constructor,
 * and each tick counts down until it presses OK automatically. Both buttons stop the timer before
 * setting DialogResult and closing. In single-button mode the give-up button is collapsed once the
 * window has loaded, and dragging anywhere with the left mouse button moves the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerManagement.Controls
{
    /// <summary>
    /// MessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBox : Window
    {
        public MessageBox(string descrition, string title, bool isSingelButtonType, int countDown = 0)
        {
            InitializeComponent();
            this.tb_Description.Text = descrition;
            this.tb_Title.Text = title;
            this.Title = title;
            m_CountDown = countDown;
            m_CloseTimer = new System.Windows.Threading.DispatcherTimer();
            m_CloseTimer.Interval = new TimeSpan(0, 0, 1);
            m_CloseTimer.Tick += new EventHandler(Close_Tick);
            // However the dialog closes, no later tick may set DialogResult on the closed window.
            this.Closed += delegate { m_CloseTimer.IsEnabled = false; };

            // Zero disables the countdown; a negative value also starts the timer, and the first
            // tick then closes the window because the check is <= 0.
            if (m_CountDown != 0)
            {
                m_CloseTimer.IsEnabled = true;
            }

            if (isSingelButtonType)
            {
                this.Loaded += new RoutedEventHandler(MessageBox_Loaded);
            }

        }

        void Close_Tick(object sender, EventArgs e)
        {
            // Example: a countDown of 3 goes 2, 1, 0 over three ticks, so OK fires about three
            // seconds after construction, not after the window is shown.
            m_CountDown--;
            if (m_CountDown <= 0)
            {
                btn_OK_Click(null, null);
            }
        }
        System.Windows.Threading.DispatcherTimer m_CloseTimer;
        int m_CountDown;

        // For Single Button Type MessageBox
        void MessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.btn_GiveUp.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            m_CloseTimer.IsEnabled = false;
            this.DialogResult = true;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_GiveUp_Click(object sender, RoutedEventArgs e)
        {
            m_CloseTimer.IsEnabled = false;
            this.DialogResult = false;
            this.Close();
        }
    }
}
