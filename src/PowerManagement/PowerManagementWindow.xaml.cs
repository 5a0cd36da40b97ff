/*
 * Hosts the power-management main window, which shows exactly one of four sub-pages at a time on
 * the canvas cvs_MainPanel. The three toggle buttons, plus the Setting button inside the plan
 * page, are mapped by control Name to their pages in m_ControlDic. Every switch hides all canvas
 * children and then shows the mapped page. The map and the pages are built only in the canvas
 * Loaded handler, so a lookup before that would find no key. Closing the window normally hides it
 * to the tray icon; the window can also hand over to a desktop gadget.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Effects;

using PowerManagement.Controls;
using PowerManagement.Styles;
using Valravia.PowerManagement.Common;
using System.Windows.Media.Animation;

namespace PowerManagement
{
    public partial class PowerManagementWindow : Window
    {
        /// <summary>
        /// Keys are button Name strings and values are the pages they reveal; Add throws if two
        /// buttons share a Name.
        /// </summary>
        private Dictionary<string, UIElement> m_ControlDic = new Dictionary<string, UIElement>();
        /// <summary>
        /// Used only to find the other checked toggles so they can be cleared when one page is
        /// chosen.
        /// </summary>
        private List<ShiningToggleButton> m_ToggleButtonList = new List<ShiningToggleButton>(3);

        /// <summary>
        /// 标识是否真正关闭窗口
        /// 默认设置为false，这样关闭窗口时，就不会真正关闭
        /// </summary>
        public static bool IsRealClose = false;

        private PowerPlanCtrl m_PowerPlanCtrl = null;

        public static string ActiveMode;    // 当前运用方案
        public static string SelectedMode;  // 当前选择的方案

        /// <summary>
        /// Registers this instance with the ContextMenuGenerater singleton, so the tray and gadget
        /// code can reach the window.
        /// </summary>
        public PowerManagementWindow()
        {         
            InitializeComponent();

            m_ToggleButtonList.Add (btn_Effect);
            m_ToggleButtonList.Add (btn_EnergyMode);
            m_ToggleButtonList.Add (btn_PowerOffOnSetting);

            // 设置主界面打开状态
            ContextMenuGenerater.GetInstance().MainWindow = this;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PowerManagementWindow_IsVisibleChanged);

            ShowInTaskbar = true;
        }

        /// <summary>
        /// Unless IsRealClose is set, the close is cancelled and the window is hidden to the tray
        /// instead; base.OnClosing still runs, with Cancel already true.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!IsRealClose)
            {
                // Cancel the close
                e.Cancel = true;
                this.btn_ToTaskBar_Click(null, null);
            }

            base.OnClosing(e);
        }

        private void PowerManagementWindow_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e)
        {
            ContextMenuGenerater.GetInstance().IsShowMainWindow = true;
        }

        /// <summary>
        /// The detail-settings page depends on the OS version: the XP or Win7 variant. Any other
        /// version throws before any page is added, so the canvas stays empty.
        /// </summary>
        private void cvs_MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // 实例化各子页面
            m_PowerPlanCtrl = new PowerPlanCtrl();
            PowerOff_OnSettingsCtrl powerOffCtrl = new PowerOff_OnSettingsCtrl();
            PowerSaveEffectivenessCtrl powerEffectCtrl = new PowerSaveEffectivenessCtrl();
            UserControl powerPlanDetailsCtrl;
            switch (CommonInfo.OSVersion)
            {
                case WinVersion.WindowsXp:
                    powerPlanDetailsCtrl = new PowerPlanSetting_XPCtrl();
                    (powerPlanDetailsCtrl as PowerPlanSetting_XPCtrl).btn_Cancel.Click += BackToEnergyMode;
                    (powerPlanDetailsCtrl as PowerPlanSetting_XPCtrl).btn_Apply.Click += BackToEnergyMode;
                    break;
                case WinVersion.Windows7:
                    powerPlanDetailsCtrl = new PowerPlanSetting_Win7Ctrl();
                    (powerPlanDetailsCtrl as PowerPlanSetting_Win7Ctrl).btn_Cancel.Click += BackToEnergyMode;
                    (powerPlanDetailsCtrl as PowerPlanSetting_Win7Ctrl).btn_Apply.Click += BackToEnergyMode;
                    break;
                default:
                    throw new Exception(App.Current.FindResource("Main_OSVersionException").ToString());
            }

            // The fourth key is the Name of the Setting button inside the plan page, so it must
            // differ from the three toggle button names.
            m_ControlDic.Add(btn_Effect.Name, powerEffectCtrl);
            m_ControlDic.Add(btn_PowerOffOnSetting.Name, powerOffCtrl);
            m_ControlDic.Add(btn_EnergyMode.Name, m_PowerPlanCtrl);
            m_ControlDic.Add(m_PowerPlanCtrl.btn_Setting.Name, powerPlanDetailsCtrl);

            // All four pages start visible; the plan page's Loaded handler later hides all but the
            // energy-mode page.
            cvs_MainPanel.Children.Add(m_PowerPlanCtrl);
            cvs_MainPanel.Children.Add(powerOffCtrl);
            cvs_MainPanel.Children.Add(powerEffectCtrl);
            cvs_MainPanel.Children.Add(powerPlanDetailsCtrl);

            m_PowerPlanCtrl.Loaded += powerPlan_Loaded;
            // The Setting button opens the detail page. That page's Cancel and Apply buttons
            // return through BackToEnergyMode.
            m_PowerPlanCtrl.btn_Setting.Click += btn_Setting_Click;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 回到节能模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackToEnergyMode(object sender, RoutedEventArgs e)
        {
            // Returns to the plan page without touching any toggle button's IsChecked state.
            foreach (UIElement element in cvs_MainPanel.Children)
            {
                element.Visibility = Visibility.Hidden;
            }

            m_ControlDic[btn_EnergyMode.Name].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 点击设置按钮的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Setting_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement element in cvs_MainPanel.Children)
            {
                element.Visibility = Visibility.Hidden;
            }

            // The sender must be a Button whose Name is a key in m_ControlDic; here only
            // btn_Setting is wired to this handler.
            m_ControlDic[(sender as Button).Name].Visibility = Visibility.Visible;
        }

        private void powerPlan_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the energy-mode page as the first view, once the plan page has loaded.
            ToggleButton_Click(btn_EnergyMode, null);
            btn_EnergyMode.IsChecked = true;
        }

        /// <summary>
        /// 页面切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (ShiningToggleButton button in m_ToggleButtonList)
            {
                if (sender != button)
                {
                    if (button.IsChecked == true)
                    {
                        // 修改checked状态的值，调用其Unchecked事件
                        button.ShiningToggleButton_Unchecked(null, null);
                        button.IsChecked = false;
                    }
                }
            }

            // A null sender, or one whose Name is not a key, makes the lookup below fail.
            ToggleButton btnSender = sender as ToggleButton;

            foreach (UIElement element in cvs_MainPanel.Children)
            {
                element.Visibility = Visibility.Hidden;
            }

            // Example: clicking btn_Effect unchecks btn_EnergyMode if it was checked, hides all
            // four pages and shows powerEffectCtrl.
            m_ControlDic[btnSender.Name].Visibility = Visibility.Visible;
            // Clicking an already-checked ToggleButton flips it to unchecked before Click is
            // raised; setting it back to true keeps the current page's button selected.
            btnSender.IsChecked = true;
        }

        /// <summary>
        /// 通知栏点击切换到右下角图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ToTaskBar_Click(object sender, RoutedEventArgs e)
        {
            // Hides the window rather than closing it and makes the tray icon visible, so the user
            // can bring the window back from the tray.
            this.Visibility = Visibility.Hidden;
            ContextMenuGenerater.GetInstance().NotifyIcon.Visible = true;

        }

        /// <summary>
        /// 通知栏点击切换到桌面小工具
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ToGadget_Click(object sender, RoutedEventArgs e)
        {
            // The gadget is created once, stored on the singleton and reused by later calls.
            if (ContextMenuGenerater.GetInstance().Gadget == null)
            {
                ContextMenuGenerater.GetInstance().Gadget = new Gadget(this);
            }
            
            this.Visibility = Visibility.Hidden;
            ContextMenuGenerater.GetInstance().Gadget.Show();
        }

        /// <summary>
        /// 打开帮助文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Help_Click(object sender, RoutedEventArgs e)
        {
            // If the help file cannot be opened, a localized tip is shown in a modal message box.
            bool succeed = App.wrapper.OpenHelpFile();
            if (!succeed)
            {
                new Controls.MessageBox(App.Current.FindResource("Text_UnDo").ToString(), App.Current.FindResource("Capital_Tips").ToString(), true).ShowDialog();
            }
        }
    }
}
