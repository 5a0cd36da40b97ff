/*
 * Edit page for a plan's Windows XP power settings: display, disk, standby and hibernate timeouts
 * in minutes, a password on resume, and a processor throttle mode. Each time the control becomes
 * visible, it reads the plan currently selected in PowerPlanCtrl through App.wrapper into
 * m_SettingsForWinXP and pushes the values into the sliders, checkbox and combo box. Apply reads
 * the controls back into a new PowerPlanSettings and writes it to the same plan. Editing is
 * enabled only when the window's selected mode is "Custom", and OK simply runs the Apply logic.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PowerManagement.Controls;
using PowerManagement.Styles;
using System;
using CalleRel.CalleRel.PieChart;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Valravia.PowerManagement;
using Valravia.PowerManagement.Common;
using Valravia.PowerManagement.PowerSchemeForWinXP;

namespace PowerManagement.Controls
{
    /// <summary>
    /// PowerPlanSetting_XPCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class PowerPlanSetting_XPCtrl : UserControl
    {
        /// <summary>
        /// Holds the settings last read for the current plan. Because it is refilled on every show,
        /// the constructor's look-up only sees a freshly constructed object.
        /// </summary>
        private PowerPlanSettings m_SettingsForWinXP = new PowerPlanSettings();

        /// <summary>
        /// Throttle choices in a fixed order: maximum, minimum, adaptive. Index 2, the adaptive
        /// entry, is the fallback when nothing matches, so this order must be kept.
        /// </summary>
        private List<CPUThrottleDp> m_CPUThrottles = new List<CPUThrottleDp>();

        public PowerPlanSetting_XPCtrl()
        {
            InitializeComponent();
            IsVisibleChanged += PowerPlanSetting_XP_IsVisibleChanged;

            m_CPUThrottles.Add(new CPUThrottleDp
            {
                CPUThrottle = Application.Current.FindResource("PPS_CPUState_Constant").ToString(),
                Throttle = PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_MAXIMUM
            });


            m_CPUThrottles.Add(new CPUThrottleDp
            {
                CPUThrottle = Application.Current.FindResource("PPS_CPUUsage_Degrade").ToString(),
                Throttle = PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_MINIMUM
            });


            m_CPUThrottles.Add(new CPUThrottleDp
            {
                CPUThrottle = Application.Current.FindResource("PPS_CPUUsage_Adaptive").ToString(),
                Throttle = PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_ADAPTIVE
            });


            // The visibility handler selects the shown plan's throttle again.
            cbb_CPUThrottle.ItemsSource = m_CPUThrottles;

            // 处理器节电状态
            if (m_SettingsForWinXP.processorState != PROCESSOR_THROTTLE.PROCESSOR_THROTTLE_NONE)
            {
                // Linear search for the entry whose Throttle equals the stored state. If none
                // matches, the selection is left unset.
                foreach (var item in m_CPUThrottles)
                {
                    if (item.Throttle == m_SettingsForWinXP.processorState)
                    {
                        cbb_CPUThrottle.SelectedItem = item;
                        break;
                    }
                }
            }
            else
                cbb_CPUThrottle.SelectedItem = m_CPUThrottles[2];
        }

        /// <summary>
        /// Acts only when the control becomes visible, so the settings are reloaded every time the
        /// page is shown.
        /// </summary>
        void PowerPlanSetting_XP_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((bool)e.NewValue) == true)
            {
                PowerPlan curPlan = PowerPlanCtrl.CurSelectedPlan;
                // Fills m_SettingsForWinXP by ref for the selected plan before any control is
                // updated from it.
                App.wrapper.GetPowerPlanSettings(curPlan, ref m_SettingsForWinXP);

                // Timeouts go to the slider controls as total minutes, which is also the unit
                // Apply reads back from CurValue.
                sc_CloseMonitor.SetValue(m_SettingsForWinXP.displayOffTime.TotalMinutes);
                sc_HardDiskStop.SetValue(m_SettingsForWinXP.diskOffTime.TotalMinutes);
                sc_Hibernate.SetValue(m_SettingsForWinXP.hibernateTime.TotalMinutes);
                sc_StandBy.SetValue(m_SettingsForWinXP.standByTime.TotalMinutes);

                cb_IsNeedPasswordWhenRecoverFromStandBy.IsChecked = m_SettingsForWinXP.requirePassword;
                // Uses the same match as the constructor, but falls back to the adaptive entry
                // when the stored state is not in the list. For example, PROCESSOR_THROTTLE_NONE
                // has no entry and gets the fallback.
                cbb_CPUThrottle.SelectedItem = m_CPUThrottles.Find(item => item.Throttle == m_SettingsForWinXP.processorState) ?? m_CPUThrottles[2];

                // The comparison is exact and case-sensitive, so only the string "Custom" enables
                // editing. A null or empty mode disables it.
                if (PowerManagement.PowerManagementWindow.SelectedMode != "Custom")
                {
                    // 当不是定制模式时，不能变动设置，只能观察
                    grd_Setting.IsEnabled = false;
                    btn_Apply.IsEnabled = false;
                }
                else
                {
                    grd_Setting.IsEnabled = true;
                    btn_Apply.IsEnabled = true;
                }
                // With no selected mode the title is left as it was, since the resource key below
                // is built from the mode name.
                if (string.IsNullOrEmpty(PowerManagement.PowerManagementWindow.SelectedMode))
                {
                    return;
                }

                // The title joins a mode-specific resource with the shared PPS_Title text. For
                // example, mode "Custom" reads the key "PowerSE_CustomMode".
                tb_Title.Text = Application.Current.FindResource("PowerSE_" + PowerManagement.PowerManagementWindow.SelectedMode + "Mode")
                  + Application.Current.FindResource("PPS_Title").ToString();
            }
        }

        /// <summary>
        /// Builds a fresh PowerPlanSettings instead of editing m_SettingsForWinXP, so any field not
        /// assigned below keeps the value a new instance has.
        /// </summary>
        private void btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            PowerPlan curPlan = PowerPlanCtrl.CurSelectedPlan;
            PowerPlanSettings setting = new PowerPlanSettings();

            // CurValue is truncated to whole minutes, so 90.7 becomes 90. TimeSpan(0, m, 0)
            // carries minutes over 59 into hours.
            setting.diskOffTime = new TimeSpan(0, (int)(sc_HardDiskStop.CurValue), 0);
            setting.displayOffTime = new TimeSpan(0, (int)sc_CloseMonitor.CurValue, 0);
            setting.hibernateTime = new TimeSpan(0, (int)sc_Hibernate.CurValue, 0);
            // The show handler never leaves the combo box selection null, because it always
            // applies the adaptive fallback.
            setting.processorState = (cbb_CPUThrottle.SelectedItem as CPUThrottleDp).Throttle;
            // IsChecked is a nullable bool, and this cast assumes the checkbox has only two
            // states.
            setting.requirePassword = (bool)cb_IsNeedPasswordWhenRecoverFromStandBy.IsChecked;
            setting.standByTime = new TimeSpan(0, (int)sc_StandBy.CurValue, 0);

            App.wrapper.SetPowerPlanSettings(curPlan, setting);
        }

        /// <summary>
        /// OK applies the settings by reusing the Apply handler, which reads neither its sender nor
        /// its event args.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            btn_Apply_Click(null, null);
        }
    }
}
