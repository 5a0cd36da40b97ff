/*
 * Edits the settings of the plan held in PowerPlanCtrl.CurSelectedPlan through App.wrapper. Each
 * time the control becomes visible it reads that plan into the sliders, number boxes and checkbox,
 * records the active plan's normal brightness, and enables inputs according to
 * PowerManagementWindow.SelectedMode. Dragging either brightness slider previews its value on the
 * display, and releasing the mouse puts the recorded brightness back. Apply builds a new settings
 * object from the inputs, writes it to the selected plan and shows its normal brightness, which
 * then becomes the value restored on release; OK runs the same code as Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valravia.PowerManagement;
using Valravia.PowerManagement.PowerSchemeForWin7;


namespace PowerManagement.Controls
{
    /// <summary>
    /// PowerPlanSetting_Win7Ctrl.xaml 的交互逻辑
    /// </summary>
    public partial class PowerPlanSetting_Win7Ctrl : UserControl
    {
        /// <summary>
        /// Filled by reference each time the page is shown; Apply does not read it but builds its
        /// own settings object.
        /// </summary>
        PowerPlanSettings m_SettingsForWin7 = new PowerPlanSettings();
        /// <summary>
        /// Normal brightness of the currently active plan, read on each showing, or the one Apply
        /// last put on the display. It is restored whenever a brightness slider is released.
        /// </summary>
        int m_MonitorOriBrightness;//原屏幕亮度
        /// <summary>
        /// Set only when the page is shown, so it keeps the loaded value even after Apply changes
        /// the plan's brightness.
        /// </summary>
        int m_PlanBritness;

        /// <summary>
        /// 页面初始化
        /// </summary>
        public PowerPlanSetting_Win7Ctrl()
        {
            InitializeComponent();
            // Hooked so the fields reload on every showing, not only once at construction.
            this.IsVisibleChanged +=
                new System.Windows.DependencyPropertyChangedEventHandler(PowerPlanSetting_Win7_IsVisibleChanged);
            // Both brightness sliders share the wrapper's range; when max equals min the showing
            // handler turns their function off.
            sl_Brightness.SliderMax = App.wrapper.maxBrightness;
            sl_Brightness.SliderMin = App.wrapper.minBrightness;
            sl_PowerSaveBrightness.SliderMax = App.wrapper.maxBrightness;
            sl_PowerSaveBrightness.SliderMin = App.wrapper.minBrightness;
            // The display-off slider covers 0 to 10 on the time scale of TimeSliderControl, which
            // SetValue fills from TotalMinutes: 0 to 360 minutes.
            sl_CloseMonitor.SliderMax = 10;
            sl_CloseMonitor.SliderMin = 0;
            // Both brightness sliders share one preview handler and one restore handler, hooked on
            // their inner Slider, which is what ChangeMonitorBrightness casts its sender to.
            sl_Brightness.sl_CustomSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(ChangeMonitorBrightness);
            // PreviewMouseUp tunnels, so it reaches this handler before child elements such as the
            // thumb can mark the release handled.
            sl_Brightness.sl_CustomSlider.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(RevertBrightness);

            sl_PowerSaveBrightness.sl_CustomSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(ChangeMonitorBrightness);
            sl_PowerSaveBrightness.sl_CustomSlider.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(RevertBrightness);
            //非管理员禁用“从待机恢复时需要密码”
            cb_IsNeedPasswordWhenRecoverFromStandBy.IsEnabled = App.wrapper.IsAdmin();
        }

        private void RevertBrightness(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A dragged value is only a preview; the display goes back here until Apply stores a
            // new value.
            App.wrapper.AdjustMonitorBrightness(m_MonitorOriBrightness);
        }

        private void ChangeMonitorBrightness(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A value equal to the selected plan's brightness is not sent to the display, nor one
            // the page sets when it shows a plan: only a slider held by the mouse previews.
            if (m_PlanBritness != (int)(e.NewValue) && (sender as Slider).IsMouseCaptureWithin)
            {
                // The double is truncated, e.g. 57.8 is sent as 57.
                App.wrapper.AdjustMonitorBrightness((int)(e.NewValue));
            }
        }

        #region 响应页面显示动作，加载显示当前模式数值
        /// <summary>
        /// 响应页面显示动作，加载显示当前模式数值
        /// </summary>
        private void PowerPlanSetting_Win7_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible does anything; hiding leaves the display and the fields as
            // they are.
            if ((bool)e.NewValue)
            {
                // Equal bounds give a range of one value, so both brightness sliders and the
                // dimming time slider are turned off.
                if (App.wrapper.maxBrightness == App.wrapper.minBrightness)
                {
                    sl_Brightness.IsFuncEnable = false;
                    sl_PowerSaveBrightness.IsFuncEnable = false;
                    this.sl_PowerSaveBrightnessTime.IsFuncEnable = false;
                }
                else
                {
                    sl_Brightness.IsFuncEnable = true;
                    sl_PowerSaveBrightness.IsFuncEnable = true;
                    sl_PowerSaveBrightnessTime.IsFuncEnable = true;
                }
                //设置界面上各个值
                PowerPlan plan = PowerPlanCtrl.CurSelectedPlan;
                // Times go to the sliders as whole minutes, so parts of a minute are dropped, e.g.
                // 90 seconds shows as 1.
                App.wrapper.GetPowerPlanSettings(plan, ref m_SettingsForWin7);
                this.sl_CloseMonitor.SetValue((int)m_SettingsForWin7.displayOffTime.TotalMinutes);
                // Set before the slider is filled, so any ValueChanged that SetValue raises
                // already compares against this plan's value.
                m_PlanBritness = m_SettingsForWin7.normalBrightness;
                this.sl_Brightness.SetValue(m_SettingsForWin7.normalBrightness);
                this.sl_HardDiskStop.SetValue((int)m_SettingsForWin7.diskOffTime.TotalMinutes);
                this.sl_Hibernate.SetValue((int)m_SettingsForWin7.hibernateTime.TotalMinutes);
                this.sl_PowerSaveBrightness.SetValue(m_SettingsForWin7.idleBrightness);
                this.sl_PowerSaveBrightnessTime.SetValue((int)m_SettingsForWin7.monitorIdleTime.TotalMinutes);
                this.sl_Sleep.SetValue((int)m_SettingsForWin7.standByTime.TotalMinutes);
                this.cb_IsNeedPasswordWhenRecoverFromStandBy.IsChecked = m_SettingsForWin7.requirePassword;
                this.nud_CPUMaxState.Value = (decimal)(m_SettingsForWin7.maxProcessorState);
                this.nud_CPUMinState.Value = (decimal)(m_SettingsForWin7.minProcessorState);
                //获取显示器初始亮度
                PowerPlanSettings powerPlanSettings = new PowerPlanSettings();
                // The restore value comes from the plan currently active, which can differ from
                // the selected plan being edited: with plan A active and plan B selected,
                // releasing a slider returns the display to A's normal brightness.
                App.wrapper.GetPowerPlanSettings(App.wrapper.CurrentPowerPlan, ref powerPlanSettings);
                m_MonitorOriBrightness = powerPlanSettings.normalBrightness;
                
                //UI状态的控制
                //自定义是可有输入的
                if (PowerManagementWindow.SelectedMode == "Custom")
                {
                    // This branch enables the timing, processor and password inputs; the
                    // brightness sliders keep whatever IsEnabled state they already have.
                    this.grd_Setting.IsEnabled = true;
                    this.btn_Apply.IsEnabled = true;
                    this.sl_CloseMonitor.IsEnabled = true;
                    this.sl_HardDiskStop.IsEnabled = true;
                    this.sl_Hibernate.IsEnabled = true;
                    this.sl_PowerSaveBrightnessTime.IsEnabled = true;
                    this.sl_Sleep.IsEnabled = true;
                    this.nud_CPUMaxState.IsEnabled = true;
                    this.nud_CPUMinState.IsEnabled = true;
                    this.cb_IsNeedPasswordWhenRecoverFromStandBy.IsEnabled = true;
                }
                else //非自定义模式下只有亮度控制（Brightness和PowerSaveBrightness）可以输入，其余组件都不可输入
                {
                    this.grd_Setting.IsEnabled = true;
                    this.btn_Apply.IsEnabled = true;
                    this.sl_Brightness.IsEnabled = true;
                    this.sl_PowerSaveBrightness.IsEnabled = true;

                    // Outside Custom mode, Apply and the two brightness sliders stay usable while
                    // timing, processor and password inputs are locked.
                    this.sl_CloseMonitor.IsEnabled = false;
                    this.sl_HardDiskStop.IsEnabled = false;
                    this.sl_Hibernate.IsEnabled = false;
                    this.sl_PowerSaveBrightnessTime.IsEnabled = false;
                    this.sl_Sleep.IsEnabled = false;
                    this.nud_CPUMaxState.IsEnabled = false;
                    this.nud_CPUMinState.IsEnabled = false;
                    this.cb_IsNeedPasswordWhenRecoverFromStandBy.IsEnabled = false;
                }

                // A null or empty mode has already taken the non-Custom branch above and returns
                // here before the title is built, leaving tb_Title as it was.
                if (String.IsNullOrEmpty(PowerManagementWindow.SelectedMode))
                {
                    return;
                }
                //设置方案的描述文本
                this.tb_Title.Text = Application.Current.FindResource("PowerSE_" + PowerManagementWindow.SelectedMode + "Mode").ToString() + Application.Current.FindResource("PPS_Title").ToString();
            }
        }
        #endregion

        #region 保存按钮事件
        /// <summary>
        /// 保存按钮事件
        /// </summary>
        private void btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Builds a fresh settings object from the inputs rather than editing
            // m_SettingsForWin7.
            PowerPlan plan = PowerPlanCtrl.CurSelectedPlan;
            //根据界面设置方案的各项数值
            PowerPlanSettings powerSet = new PowerPlanSettings();
            // Slider values are truncated to whole minutes, e.g. 12.7 gives a 12-minute TimeSpan.
            powerSet.diskOffTime = new TimeSpan(0, (int)this.sl_HardDiskStop.CurValue, 0);
            powerSet.displayOffTime = new TimeSpan(0, (int)this.sl_CloseMonitor.CurValue, 0);
            powerSet.hibernateTime = new TimeSpan(0, (int)this.sl_Hibernate.CurValue, 0);
            powerSet.idleBrightness = (int)this.sl_PowerSaveBrightness.CurValue;
            powerSet.maxProcessorState = (int)this.nud_CPUMaxState.Value;
            powerSet.minProcessorState = (int)this.nud_CPUMinState.Value;
            powerSet.monitorIdleTime = new TimeSpan(0, (int)sl_PowerSaveBrightnessTime.CurValue, 0);
            powerSet.normalBrightness = (int)this.sl_Brightness.CurValue;
            powerSet.requirePassword = this.cb_IsNeedPasswordWhenRecoverFromStandBy.IsChecked.Value;
            powerSet.standByTime = new TimeSpan(0, (int)this.sl_Sleep.CurValue, 0);
            //设置方案
            App.wrapper.SetPowerPlanSettings(plan, powerSet);
            //立即调节屏幕亮度
            App.wrapper.AdjustMonitorBrightness(powerSet.normalBrightness);
            // Makes the applied value the one restored on the next slider release, until the next
            // showing reloads it from the active plan.
            m_MonitorOriBrightness = powerSet.normalBrightness;
        }
        #endregion 保存按钮

        #region OK按钮事件
        /// <summary>
        /// OK按钮事件
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Passes null sender and arguments, which the Apply handler does not read.
            btn_Apply_Click(null, null);
        }
        #endregion
    }
}
