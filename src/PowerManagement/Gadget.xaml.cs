/*
 * Small companion window kept at the top-right corner of the primary screen. It shows the active
 * power mode, the power-button setting, the next scheduled shutdown and a live processor usage
 * figure. RefreshUI reads this state from App.wrapper and PowerManagementWindow.ActiveMode, and
 * runs at construction and on every visibility change. The screen size is converted from pixels to
 * device-independent units using the main window's DPI, both at start and whenever display
 * settings change. LocationChanged keeps the window near those bounds, the buttons hand control
 * back to the parent window or the tray icon, and the close menu item closes both windows.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Valravia.PowerManagement;
using System.Windows.Interop;
using System.Windows.Input;
using PowerManagement.Styles;
using System.Windows.Threading;


namespace PowerManagement
{
    /// <summary>
    /// Gadget.xaml 的交互逻辑
    /// </summary>
    public partial class Gadget : Window
    {
        /// <summary>
        /// Window that Revert shows again and that the close menu item closes after this one.
        /// </summary>
        private Window m_Parent;
        
        public Window ParentWindow
        {
            set
            {
                m_Parent = value;
            }
        }

        /// <summary>
        /// A value set here is used as given by the location checks; nothing divides it by DPI
        /// afterwards.
        /// </summary>
        public int ScreenWidth
        {
            set
            {
                m_ScreenWidth = value;
            }
        }

        public int ScreenHeight
        {
            set
            {
                m_ScreenHeight = value;
            }
        }
      
        public Gadget(Window parent )
        {
            InitializeComponent();
            m_Parent = parent;
            
            // The usage text is refreshed on each tick of the line control's own timer.
            pul_Line.OneSecTickTimer.Tick += OneSecTickTimer_Tick;
            
            IsVisibleChanged += Gadget_IsVisibleChanged ;
            // Re-pins the window to the top-right corner whenever the screen resolution or DPI
            // changes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += delegate { AutoChangeLocation(); };
            RefreshUI();


            WindowInteropHelper ih = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr sourceHandle = ih.Handle;
           System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(sourceHandle);
           // DpiX / 96 is the scale factor from pixels to WPF units, so 144 dpi gives 1.5.
           double dpi = g.DpiX/96;
           g.Dispose();


           // Converts the pixel size from the field initialisers into WPF units. For example, 1920
           // px at a scale of 1.5 gives 1280, and Left = 1280 − Width puts the window against the
           // right edge.
           m_ScreenWidth = (int)(m_ScreenWidth/ dpi);
           m_ScreenHeight = (int)(m_ScreenHeight/ dpi);

           Left = m_ScreenWidth - Width;
           Top = 0;
                     

        }

        public void AutoChangeLocation()
        {
            WindowInteropHelper ih = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr sourceHandle = ih.Handle;
            System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(sourceHandle);
            double dpi = g.DpiX / 96;
            g.Dispose();

            // Unlike the constructor, this re-reads the primary screen's current pixel size before
            // dividing by the DPI scale.
            m_ScreenWidth = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / dpi);
            m_ScreenHeight = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / dpi);

            Left = m_ScreenWidth - Width;
            Top = 0;
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so these start in pixels and the
        /// constructor converts them.
        /// </summary>
        private int m_ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        private int m_ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        private void RefreshUI()
        {
            // When no shutdown is scheduled, the date and time labels keep their prefixes but show
            // no value.
            cb_StartupPowerOff_OnSetting.IsChecked = App.wrapper.PowerButtonAction;

            if (App.wrapper.RegularShutdown)
            {
                tb_UseRegularClose.Text = Application.Current.FindResource("Gadget_UseRegularClose").ToString();
                tb_Date.Text = Application.Current.FindResource("Gadget_Date").ToString() + App.wrapper.NextShutdownTime.ToShortDateString();
                tb_Time.Text = Application.Current.FindResource("Gadget_Time").ToString() + App.wrapper.NextShutdownTime.ToShortTimeString();
            }
            else
            {
                tb_UseRegularClose.Text = Application.Current.FindResource("Gadget_NotUseRegularClose").ToString();
                tb_Date.Text = Application.Current.FindResource("Gadget_Date").ToString();
                tb_Time.Text = Application.Current.FindResource("Gadget_Time").ToString();
            }

            // Both the image path and the title key are built from ActiveMode. Each mode therefore
            // needs a matching image and resource; for example, "Custom" needs Custom.png and
            // Gadget_Title_Custom.
            img_TitleImage.Source = new BitmapImage(new Uri(@"/Resources;Component/ImageResource/Gadget/"
           + PowerManagement.PowerManagementWindow.ActiveMode + @".png", UriKind.Relative));
            tb_Title.Text = Application.Current.FindResource("Gadget_Title_" + PowerManagement.PowerManagementWindow.ActiveMode).ToString();
        }

        void Gadget_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshUI();
            // Runs on both show and hide, and each time sets IsShowMainWindow on the shared
            // ContextMenuGenerater instance to false.
            ContextMenuGenerater.GetInstance().IsShowMainWindow = false;
        }

        void OneSecTickTimer_Tick(object sender, EventArgs e)
        {
            tb_ProcessorUsage.Text = pul_Line.ProcessorUsage + "%";
        }

        #region 右键菜单
        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            // The static IsRealClose flag is set before either window closes, so any closing logic
            // that reads it already sees true.
            PowerManagementWindow.IsRealClose = true;
            this.Close();
            m_Parent.Close();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
        #endregion
      

        private void btn_Revert_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes the gadget so it can be shown again, then shows and focuses
            // the parent in its place.
            this.Visibility = Visibility.Hidden;
            m_Parent.Visibility = Visibility.Visible;
            m_Parent.Focus();
        }

        private void btn_MiniMize_Click(object sender, RoutedEventArgs e)
        {
            // Leaves only the tray icon visible; the parent's visibility is not changed here.
            this.Visibility = Visibility.Hidden;
            ContextMenuGenerater.GetInstance().NotifyIcon.Visible = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void cb_StartupPowerOff_OnSetting_Click(object sender, RoutedEventArgs e)
        {
            //当点击checkbox事件触发时，还未触发状态变化，checkbox状态是原来的状态
            //这时，设置checkbox状态变化
            cb_StartupPowerOff_OnSetting.IsChecked = !cb_StartupPowerOff_OnSetting.IsChecked;
            // The flipped state is applied at once, so each click writes the new power-button
            // action through App.wrapper.
            App.wrapper.ApplyPowerButtonAction((bool)cb_StartupPowerOff_OnSetting.IsChecked);
        }

  
        /// <summary>
        /// Edge clamp in WPF units. The window snaps to the right edge once its right side comes
        /// within 50 of it: with a screen width of 1280 and a gadget width of 200, any Left above
        /// 1030 becomes 1080. At the bottom it snaps only after overhanging by more than 50, and
        /// the left and top edges are not clamped.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (Left + Width > m_ScreenWidth - 50)
            {
                Left = m_ScreenWidth - Width;
            }

            if (Top + Height > m_ScreenHeight + 50)
            {
                Top = m_ScreenHeight - Height;
            }
        }

    }
}
