/*
 * Edits the scheduled-shutdown settings, the reminder before it and the one-key power button
 * action, all stored on App.wrapper. RefreshUI copies the wrapper's state into the controls at
 * construction, on Loaded, whenever the control becomes visible, on Reset and after an unanswered
 * reminder, so any edit not yet applied is discarded then. The frequency radio buttons go through
 * SelectUILayout, which records the choice in m_Df and shows the weekday list or the date picker.
 * Apply checks that a weekly plan has a day ticked, then writes everything back to the wrapper. A
 * one-second DispatcherTimer polls the wrapper's DoReminder flag and shows the reminder dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using PowerManagement.Styles;
using System.Windows.Threading;
using System.Globalization;

namespace PowerManagement.Controls
{
    /// <summary>
    /// Interaction logic for PowerOff_OnSettings.xaml
    /// </summary>
    public partial class PowerOff_OnSettingsCtrl : UserControl
    {
        /// <summary>
        /// Ticks every second; it is switched on or off only in the constructor and in Apply, from
        /// the reminder checkbox.
        /// </summary>
        private DispatcherTimer m_RemindTimer = null;
        /// <summary>
        /// Frequency currently shown; set only by SelectUILayout and saved by Apply, so a radio
        /// click changes nothing until Apply.
        /// </summary>
        private Valravia.PowerManagement.DateFrequency m_Df;
        /// <summary>
        /// Seven items whose index i matches the wrapper's weekday[i]; the same list is the combo
        /// box's ItemsSource, so RefreshUI updates the items in place instead of replacing the
        /// list.
        /// </summary>
        private List<WeekDay> m_WeekDays = new List<WeekDay>();

        /// <summary>
        /// PowerOff_OnSettings窗口的构造函数
        /// </summary>
        public PowerOff_OnSettingsCtrl()
        {
            InitializeComponent();
            //设置窗口的属性
            this.Loaded += new RoutedEventHandler(PowerOff_OnSettings_Loaded);
            // Makes the date picker format dates in the user's current culture.
            this.dpDate.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            //初始化checkbox的状态
            this.grd_ShutDownByTime.IsEnabled = false;
            this.nud_Remind.IsEnabled = false;
            //初始化定时器
            m_RemindTimer = new DispatcherTimer();
            m_RemindTimer.Interval = new TimeSpan(0, 0, 1);
            m_RemindTimer.Tick += new EventHandler(m_RemindTimer_Tick);

            Valravia.PowerManagement.TimeFrequency tf = App.wrapper.ShutdownFrequency;
            // Reads weekday[0..6] and resource keys PowerOff_OnSettings_Day0 to Day6, so the
            // wrapper's array needs at least seven entries.
            for (int i = 0; i < 7; i++)
            {
                m_WeekDays.Add(new WeekDay()
                {
                    Day = Application.Current.FindResource("PowerOff_OnSettings_Day" + i).ToString(),
                    IsChecked = tf.weekday[i]
                });
            }
            this.cbb_WeekDay.ItemsSource = m_WeekDays;

            // Must run before the check below, because it sets cb_Remind from the wrapper's
            // Reminder flag; otherwise the timer would follow the XAML default.
            RefreshUI(m_WeekDays);
            //如果勾选了提醒关机，定时器就enable
            if (this.cb_Remind.IsChecked == true)
            {
                m_RemindTimer.IsEnabled = true;
            }
            else
            {
                m_RemindTimer.IsEnabled = false;
            }

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PowerOff_OnSettingsCtrl_IsVisibleChanged);
        }

        void PowerOff_OnSettingsCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloads only when shown, not when hidden.
            if ((bool)e.NewValue)
                RefreshUI(m_WeekDays);
        }

        /// <summary>
        /// Copies the wrapper's state into the controls. Setting IsChecked from code raises no
        /// Click, so the two click handlers are called with null arguments to bring the enabled
        /// state of the dependent controls in line.
        /// </summary>
        private void RefreshUI(List<WeekDay> weekDays)
        {
            // 刷新界面
            this.cb_OneKeyPowerOn.IsChecked = App.wrapper.PowerButtonAction;
            this.cb_ShutdownByTime.IsChecked = App.wrapper.RegularShutdown;
            SelectUILayout(App.wrapper.ShutdownFrequency.dateFrequency);
            Valravia.PowerManagement.TimeFrequency TF = App.wrapper.ShutdownFrequency;
            // Hour and minute come from the stored time and its date part goes to the picker;
            // seconds are not shown.
            this.tud_ChangeTimeControl.Hour = TF.dateTime.Hour;
            this.tud_ChangeTimeControl.Min = TF.dateTime.Minute;
            this.dpDate.Value = TF.dateTime.Date;
            for (int i = 0; i < weekDays.Count; i++)
            {
                weekDays[i].IsChecked = TF.weekday[i];
            }
            cb_ShutdownByTime_Click(null, null);
            this.cb_Remind.IsChecked = App.wrapper.Reminder;
            // TotalMinutes can be fractional: a stored span of 5 minutes 30 seconds shows as 5.5.
            this.nud_Remind.Value = (decimal)App.wrapper.ReminderTimeSpan.TotalMinutes;
            cb_Remind_Click(null, null);
        }

        /// <summary>
        /// 定时关机提醒的定时器
        /// </summary>
        void m_RemindTimer_Tick(object sender, EventArgs e)
        {
            // DoReminder is cleared before the dialog, whose own loop keeps this timer ticking, so
            // each reminder is shown only once until it is set true again.
            if (App.wrapper.DoReminder && App.wrapper.Reminder)
            {
                // The text is built as front part, the reminder minutes, back part, then the
                // action word.
                string msgFront = Application.Current.FindResource("PowerOff_OnSettings_RemindMsg_Front").ToString();
                string msgBack = Application.Current.FindResource("PowerOff_OnSettings_RemindMsg_Back").ToString();
                // PowerButtonAction true picks the hibernate wording, false the shutdown wording.
                if (App.wrapper.PowerButtonAction)
                {
                    msgBack += Application.Current.FindResource("PowerOff_OnSettings_Hibernate").ToString();
                }
                else
                {
                    msgBack += Application.Current.FindResource("PowerOff_OnSettings_Shutdown").ToString();
                }
                // The last argument is the reminder minutes in seconds minus two; 5 gives 298, and
                // 5.5 is truncated to 5 first, giving 298 as well.
                MessageBox mb = new MessageBox(msgFront + this.nud_Remind.Value.ToString() + msgBack,
                                            Application.Current.FindResource("Capital_ShutdownReminder").ToString(), false,
                            (int)nud_Remind.Value * 60 - 2);
                App.wrapper.DoReminder = false;
                mb.ShowDialog();
                // 如果点击了一键关机或一键休眠动作，电脑关机/休眠后，界面会刷新
                // 没有做任何操作，刷新界面
                if (mb != null && mb.DialogResult == false)
                {
                    // Calls the one-argument overload with false; RefreshUI then reloads whatever
                    // state the wrapper is left in.
                    App.wrapper.ApplyTaskPlan(false);
                    // 刷新界面
                    RefreshUI(this.m_WeekDays);
                }

            }
        }

        /// <summary>
        /// 根据定时关机的频率(每天、每周、一次性)，调整界面
        /// </summary>
        /// <param name="df">定时关机的频率</param>
        private void SelectUILayout(Valravia.PowerManagement.DateFrequency df)
        {
            // Everything is hidden and unchecked first so that only the chosen case shows; a value
            // matching no case leaves all hidden and unchecked but is still stored in m_Df.
            this.cbb_WeekDay.Visibility = Visibility.Collapsed;
            this.tb_DateDes.Visibility = Visibility.Collapsed;
            this.dpDate.Visibility = Visibility.Collapsed;

            m_Df = df;


            this.rb_EveryDate.IsChecked = false;
            this.rb_EveryDay.IsChecked = false;
            this.rb_EveryWeek.IsChecked = false;
            
            switch (df)
            {
                case Valravia.PowerManagement.DateFrequency.DF_EVERYDAY:
                    this.rb_EveryDay.IsChecked = true;

                    // Daily has no date or weekday field, so the time panel takes column 0; weekly
                    // and one-time put their field first and move the time to column 1.
                    Grid.SetColumn(this.sp_Time, 0);

                    break;

                case Valravia.PowerManagement.DateFrequency.DF_WEEKLY:
                    this.rb_EveryWeek.IsChecked = true;

                    this.cbb_WeekDay.Visibility = Visibility.Visible;
                    this.tb_DateDes.Visibility = Visibility.Visible;
                    this.tb_DateDes.Text = Application.Current.FindResource("PowerOff_OnSettings_PowerOffOnTime_WeekDay").ToString();

                    Grid.SetColumn(this.sp_Time, 1);

                    break;
                case Valravia.PowerManagement.DateFrequency.DF_ONETIME:
                    this.rb_EveryDate.IsChecked = true;

                    this.dpDate.Visibility = Visibility.Visible;
                    this.tb_DateDes.Visibility = Visibility.Visible;
                    this.tb_DateDes.Text = Application.Current.FindResource("PowerOff_OnSettings_PowerOffOnTime_Date").ToString();

                    Grid.SetColumn(this.sp_Time, 1);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 设置窗口UI后的事件绑定
        /// </summary>
        private void PowerOff_OnSettings_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshUI(m_WeekDays);
        }

        /// <summary>
        /// 勾选了“到点自动关机”
        /// </summary>
        private void cb_ShutdownByTime_Click(object sender, RoutedEventArgs e)
        {
            // Enables or disables the whole schedule grid; RefreshUI also calls this after loading
            // the checkbox.
            if (this.cb_ShutdownByTime.IsChecked == true)
            {
                this.grd_ShutDownByTime.IsEnabled = true;
            }
            else
            {
                this.grd_ShutDownByTime.IsEnabled = false;
            }
        }

        /// <summary>
        /// 是否提醒定时关机的复选框事件
        /// </summary>
        private void cb_Remind_Click(object sender, RoutedEventArgs e)
        {
            // Enables or disables the minutes box; RefreshUI also calls this after loading the
            // checkbox.
            if (this.cb_Remind.IsChecked == true)
            {
                this.nud_Remind.IsEnabled = true;
            }
            else
            {
                this.nud_Remind.IsEnabled = false;
            }
        }


        /// <summary>
        /// 应用按钮的事件处理程序
        /// </summary>
        private void btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Copies the ticks into a fresh seven-slot array; the list always holds seven items,
            // so every slot is filled.
            bool noWeekdayTicked = true;
            bool[] weekday = new bool[7];
            for (int i = 0; i < m_WeekDays.Count; i++)
            {
                weekday[i] = m_WeekDays[i].IsChecked;
                if (weekday[i])
                {
                    noWeekdayTicked = false;
                }
            }
            // A weekly plan with no day ticked is rejected only while scheduled shutdown is on; on
            // rejection nothing is saved and the timer keeps its state.
            if (this.cb_ShutdownByTime.IsChecked == true && m_Df == Valravia.PowerManagement.DateFrequency.DF_WEEKLY
                && noWeekdayTicked)
            {
                new MessageBox(Application.Current.FindResource("PowerOff_OnSettings_NullWeekDay").ToString(),
                    Application.Current.FindResource("Capital_Tips").ToString(), true).ShowDialog();
                return;
            }
            // The timer follows the checkbox only once validation has passed.
            if (this.cb_Remind.IsChecked == true)
            {
                this.m_RemindTimer.IsEnabled = true;
            }
            else
            {
                this.m_RemindTimer.IsEnabled = false;
            }
            App.wrapper.ApplyPowerButtonAction((bool)cb_OneKeyPowerOn.IsChecked);
            // Assumes the picker holds a date; it is saved even for daily and weekly plans.
            DateTime date = (DateTime)dpDate.Value;
            // Year 1 is only a carrier for hour and minute; with Hour 22 and Min 30 the saved
            // value is the picker's day at 22:30:00.
            DateTime time = new DateTime(1, 1, 1, tud_ChangeTimeControl.Hour, tud_ChangeTimeControl.Min, 0);
            Valravia.PowerManagement.TimeFrequency tf = new Valravia.PowerManagement.TimeFrequency()
            {
                weekday = weekday,
                dateFrequency = m_Df,
                dateTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second)
            };
            // The minutes are truncated to an int, so 5.5 becomes a 5-minute span.
            App.wrapper.ApplyTaskPlan((bool)this.cb_ShutdownByTime.IsChecked, tf, (bool)this.cb_Remind.IsChecked, new TimeSpan(0, (int)this.nud_Remind.Value, 0));
        }

        /// <summary>
        /// The three radio handlers only change the layout and m_Df; the wrapper is not touched
        /// until Apply.
        /// </summary>
        private void rb_EveryDay_Click(object sender, RoutedEventArgs e)
        {
            SelectUILayout(Valravia.PowerManagement.DateFrequency.DF_EVERYDAY);
        }

        private void rb_EveryWeek_Click(object sender, RoutedEventArgs e)
        {
            SelectUILayout(Valravia.PowerManagement.DateFrequency.DF_WEEKLY);
        }
        private void rb_EveryDate_Click(object sender, RoutedEventArgs e)
        {
            SelectUILayout(Valravia.PowerManagement.DateFrequency.DF_ONETIME);
        }

        /// <summary>
        /// Reloads from the wrapper, dropping any edits not yet applied.
        /// </summary>
        private void btn_Reset_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshUI(m_WeekDays);
        }
        /// <summary>
        /// Dims a text block to 0.4 opacity while disabled and restores full opacity when enabled;
        /// the sender must be a TextBlock.
        /// </summary>
        private void TextBlock_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (!tb.IsEnabled)
            {
                tb.Opacity = 0.4;
            }
            else
            {
                tb.Opacity = 1;
            }
        }
    }

    
}
