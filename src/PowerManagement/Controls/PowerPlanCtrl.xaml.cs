/*
 * Lets the user pick one of five power plans and apply it through App.wrapper. Each IndexButton
 * carries its PowerPlan in Tag; clicking one unchecks the others, shows the plan's description and
 * consumption percentage and resizes the consumption bar. The selection is shared through the
 * static CurSelectedPlan and PowerManagementWindow's SelectedMode and ActiveMode strings, which
 * are the button names with the first four characters removed, so "btn_Game" gives "Game". The
 * first sync with the wrapper's current plan runs when the Apply button loads; after that, each
 * time the control becomes visible again, all buttons are reset and the current plan is selected
 * anew.
 */
using System.Collections.Generic;
using Valravia.PowerManagement;
using System.Windows.Controls.Primitives;
using System.Windows;
using PowerManagement.Styles;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerManagement.Controls
{
    /// <summary>
    /// Interaction logic for PowerPlan.xaml
    /// </summary>
    public partial class PowerPlanCtrl : UserControl
    {
        /// <summary>
        /// List order sets the index stored in m_SelectedButtonIndex.
        /// </summary>
        List<IndexButton> m_ToggleButtonList = new List<IndexButton>(5);
        /// <summary>
        /// The progress bar's grid is 345 pixels wide, so the XAML width and this constant must
        /// stay equal.
        /// </summary>
        private const int PROCESS_BAR_MAX_LENGTH = 345;
        /// <summary>
        /// Starts at 0, the Game button, so the bar can be drawn before any click.
        /// </summary>
        private int m_SelectedButtonIndex = 0;
        public static Valravia.PowerManagement.PowerPlan CurSelectedPlan;
        public static Valravia.PowerManagement.PowerPlan CurActivePlan;
        /// <summary>
        /// Keeps the visibility handler from resyncing until PowerPlan_Loaded has done the first
        /// sync.
        /// </summary>
        private bool m_IsInitFinished = false;

        public PowerPlanCtrl()
        {
            InitializeComponent();
            this.btn_Apply.Loaded += new RoutedEventHandler(PowerPlan_Loaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PowerPlanCtrl_IsVisibleChanged);
            m_ToggleButtonList.Add(btn_Game);
            m_ToggleButtonList.Add(btn_News);
            m_ToggleButtonList.Add(btn_Video);
            m_ToggleButtonList.Add(btn_WorkingStudy);
            m_ToggleButtonList.Add(btn_Custom);
            for (int i = 0; i < m_ToggleButtonList.Count; i++)
            {
                // Builds a brush key from the name, so "btn_Game" looks up "GameWord".
                string brushtype = m_ToggleButtonList[i].Name.Remove(0, 4) + "Word";
                m_ToggleButtonList[i].Foreground = Application.Current.FindResource(brushtype) as System.Windows.Media.Brush;
            }
            // ToggleButton_Click, Apply and SetPowerConsumptionRatio read the plan back from these
            // Tags.
            btn_Game.Tag = Valravia.PowerManagement.PowerPlan.PP_GAME;
            btn_News.Tag = Valravia.PowerManagement.PowerPlan.PP_NEWS;
            btn_Video.Tag = Valravia.PowerManagement.PowerPlan.PP_VIDEO;
            btn_WorkingStudy.Tag = Valravia.PowerManagement.PowerPlan.PP_WORKSTUDY;
            btn_Custom.Tag = Valravia.PowerManagement.PowerPlan.PP_CUSTOMIZE;
        }

        void PowerPlanCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Draws the bar for the previous selection first; ToggleButton_Click below redraws
                // it for the current plan.
                SetPowerConsumptionRatio();
                if (m_IsInitFinished)
                {
                    // Clears the active marker and checked state on all five buttons so that only
                    // the wrapper's current plan is marked.
                    foreach (IndexButton btn in m_ToggleButtonList)
                    {
                        btn.IsActive = false;
                        btn.IndexButton_Unchecked(null,null);
                        btn.IsChecked=false;
                    }
                    // A plan value matching no button falls back to Game.
                    switch (App.wrapper.CurrentPowerPlan)
                    {
                        case Valravia.PowerManagement.PowerPlan.PP_GAME:
                            btn_Game.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_Game.Name.Remove(0, 4);
                            ToggleButton_Click(btn_Game, null);
                            break;
                        case Valravia.PowerManagement.PowerPlan.PP_NEWS:
                            btn_News.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_News.Name.Remove(0, 4);
                            ToggleButton_Click(btn_News, null);
                            break;
                        case Valravia.PowerManagement.PowerPlan.PP_VIDEO:
                            btn_Video.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_Video.Name.Remove(0, 4);
                            ToggleButton_Click(btn_Video, null);
                            break;
                        case Valravia.PowerManagement.PowerPlan.PP_WORKSTUDY:
                            btn_WorkingStudy.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_WorkingStudy.Name.Remove(0, 4);
                            ToggleButton_Click(btn_WorkingStudy, null);
                            break;
                        case Valravia.PowerManagement.PowerPlan.PP_CUSTOMIZE:
                            btn_Custom.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_Custom.Name.Remove(0, 4);
                            ToggleButton_Click(btn_Custom, null);
                            break;
                        default:
                            btn_Game.IsActive = true;
                            PowerManagementWindow.ActiveMode = btn_Game.Name.Remove(0, 4);
                            ToggleButton_Click(btn_Game, null);
                            break;
                    }
                }
            }
        }

        private void PowerPlan_Loaded(object sender, RoutedEventArgs e)
        {
            m_IsInitFinished = true;
            // Same mapping as the visibility handler, without the reset loop.
            switch (App.wrapper.CurrentPowerPlan)
            {
                case Valravia.PowerManagement.PowerPlan.PP_GAME:
                    btn_Game.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_Game.Name.Remove(0, 4);
                    ToggleButton_Click(btn_Game, null);
                    break;
                case Valravia.PowerManagement.PowerPlan.PP_NEWS:
                    btn_News.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_News.Name.Remove(0, 4);
                    ToggleButton_Click(btn_News, null);
                    break;
                case Valravia.PowerManagement.PowerPlan.PP_VIDEO:
                    btn_Video.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_Video.Name.Remove(0, 4);
                    ToggleButton_Click(btn_Video, null);
                    break;
                case Valravia.PowerManagement.PowerPlan.PP_WORKSTUDY:
                    btn_WorkingStudy.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_WorkingStudy.Name.Remove(0, 4);
                    ToggleButton_Click(btn_WorkingStudy, null);
                    break;
                case Valravia.PowerManagement.PowerPlan.PP_CUSTOMIZE:
                    btn_Custom.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_Custom.Name.Remove(0, 4);
                    ToggleButton_Click(btn_Custom, null);
                    break;
                default:
                    btn_Game.IsActive = true;
                    PowerManagementWindow.ActiveMode = btn_Game.Name.Remove(0, 4);
                    ToggleButton_Click(btn_Game, null);
                    break;
            }
            SetPowerConsumptionRatio();
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Exclusive selection is done by hand: every other button is unchecked and its
            // Unchecked handler is called directly.
            foreach (IndexButton btn in m_ToggleButtonList)
            {
                if (sender != btn)
                {
                    btn.IndexButton_Unchecked(null, null);
                    btn.IsChecked = false;
                }
            }
            ToggleButton sourceTB = sender as ToggleButton;
            // Forces the clicked button checked, even when the click would have toggled it off.
            sourceTB.IsChecked = true;
            PowerManagementWindow.SelectedMode = sourceTB.Name.Remove(0, 4);
            // The sender must be one of the five list buttons; IndexOf returns -1 for anything
            // else and the indexer below then throws.
            m_SelectedButtonIndex = m_ToggleButtonList.IndexOf(sourceTB as IndexButton);
            CurSelectedPlan = (Valravia.PowerManagement.PowerPlan)(m_ToggleButtonList[m_SelectedButtonIndex].Tag);
            // Shown in the second description line; 60 gives text ending in "60%".
            int powerConsumptionRatio = App.wrapper.GetPowerConsumptionRatio(CurSelectedPlan);
        
            // Resource keys follow the mode name, e.g. "PowerPlan_Game_Des" and
            // "PowerPlan_Game_Des2".
            this.tb_PowerPlanDescription.Text = Application.Current.FindResource("PowerPlan_" + PowerManagementWindow.SelectedMode + "_Des") as string;
            this.tb_PowerPlanDescription2.Text = Application.Current.FindResource("PowerPlan_" + PowerManagementWindow.SelectedMode + "_Des2") as string
                + powerConsumptionRatio.ToString() + "%";
            SetPowerConsumptionRatio();
        }


        private void btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            // All buttons turn white and inactive; only the applied one gets its colour brush and
            // active marker back below.
            foreach (IndexButton btn in m_ToggleButtonList)
            {
                btn.Foreground = System.Windows.Media.Brushes.White;
                btn.IsActive = false;
            }
            App.wrapper.ApplyPowerPlan((Valravia.PowerManagement.PowerPlan)(m_ToggleButtonList[m_SelectedButtonIndex].Tag));
            string brushtype = m_ToggleButtonList[m_SelectedButtonIndex].Name.Remove(0, 4) + "Word";
            m_ToggleButtonList[m_SelectedButtonIndex].Foreground = Application.Current.FindResource(brushtype) as System.Windows.Media.Brush;
            m_ToggleButtonList[m_SelectedButtonIndex].IsActive = true;
            // After Apply the active mode equals the selected mode.
            PowerManagementWindow.ActiveMode = m_ToggleButtonList[m_SelectedButtonIndex].Name.Remove(0, 4);
            SetPowerConsumptionRatio();
        }


        private void SetPowerConsumptionRatio()
        {
            // The ratio is a percentage; the right margin shrinks the bar, so 60 gives about 345 −
            // 0.6 × 345 = 138, leaving 207 of 345 pixels filled, 100 gives 0 and 0 gives 345.
            int powerConsumptionRatio = App.wrapper.GetPowerConsumptionRatio((Valravia.PowerManagement.PowerPlan)(m_ToggleButtonList[m_SelectedButtonIndex].Tag));
            Thickness tk = this.bd_ProcessBar.Margin;
            tk.Right = PROCESS_BAR_MAX_LENGTH - powerConsumptionRatio * 0.01f * PROCESS_BAR_MAX_LENGTH;
            this.bd_ProcessBar.Margin = tk;
        }

        /// <summary>
        /// Double-clicking a plan button raises Click on btn_Setting, running its Click handlers as
        /// if it had been pressed.
        /// </summary>
        private void IndexButtonMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.btn_Setting.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
    }
}
