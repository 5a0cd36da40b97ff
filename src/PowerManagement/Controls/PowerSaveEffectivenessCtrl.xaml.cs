/*
 * Shows twelve months of average power consumption from App.wrapper as a row of histogram buttons
 * offset by carbon emissions, with month labels and a pie chart that splits the selected month
 * across power plans. The constructor builds the labels and buttons. On Loaded the control
 * collapses itself, places the year label at January's column and selects the current month. Each
 * time it becomes visible, the bars and the checked month's pie are refreshed from the current
 * data. buttonHistogram_Click checks one button, rebuilds the pie data and highlights the label at
 * the same position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Valravia.PowerManagement;
using System.Windows.Media.Effects;
using PowerManagement.Styles;
using System.ComponentModel;
using PowerManagement;


namespace PowerManagement.Controls
{
    /// <summary>
    /// Bindable pie slice; only Value raises PropertyChanged, so changes made to the other members
    /// after binding are not announced.
    /// </summary>
    public class PieChartData : INotifyPropertyChanged
    {
        private double m_value;

        public double Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                RaisePropertyChangeEvent("Value");
            }
        }

        public string ModeName { get; set; }
        /// <summary>
        /// Fixed plan slot 0–4 set in GeneratePieChartDataSource; it stays the same when earlier
        /// plans are skipped, unlike the item's position in the list.
        /// </summary>
        public int Index { get; set; }
        public int Hours;

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Interaction logic for PowerSaveEffectiveness.xaml
    /// </summary>
    public partial class PowerSaveEffectivenessCtrl : UserControl
    {
        public PowerSaveEffectivenessCtrl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PowerSaveEffectiveness_Loaded);
            // Five brushes, one for each power plan that GeneratePieChartDataSource can add.
            piePlotter.ColorSelector = new CalleRel.Controls.PieChart.IndexedColourSelector { 
                Brushes = new Brush[]
                {
                    new SolidColorBrush(Color.FromRgb(0xA0,0x27,0x27)),
                    new SolidColorBrush(Color.FromRgb(0x0B,0x7A,0xB3)),
                    new SolidColorBrush(Color.FromRgb(0xDC,0x82,0x0B)),
                    new SolidColorBrush(Color.FromRgb(0x50,0x8F,0x1E)),
                    new SolidColorBrush(Color.FromRgb(0x9F,0x3D,0x93))
                } 
            };

            AvgPowerConsumption[]  avgPCArray = App.wrapper.AvgPowerConsumptionList;
            
            // Generate Month TexBlock
            int startMonth = avgPCArray[0].Month;
            // Labels start at the first record's month and wrap past December: a start of 11 gives
            // 11, 12, 1 … 10, and each one looks up resource Month1 to Month12.
            for (int i = startMonth; i < startMonth + 12; ++i)
            {
                int index = i > 12 ? i - 12 : i;
                TextBlock tb = new TextBlock();
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.Text = Application.Current.FindResource("Month" + index).ToString();
                tb.Foreground = Brushes.White;
                tb.FontSize = 12;
                gd_Month.Children.Add(tb);
                m_MonthTextList.Add(tb);
            }
            // Label i goes into grid column i, so label order matches button order, which
            // HistogramSelected relies on when it picks a label by button position.
            for (int i = 0; i < 12; ++i)
            {
                Grid.SetColumn(m_MonthTextList[i], i);
            }            

            // Generate Histogram Button
            GenerateHistogramButtonList(1, avgPCArray);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PowerSaveEffectivenessCtrl_IsVisibleChanged);
        }

        //Refresh Data when visible
        void PowerSaveEffectivenessCtrl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible refreshes. Bar i is repositioned from record i of
            // App.wrapper's current list, and the checked button's pie is rebuilt so it shows
            // up-to-date figures.
            if ((bool)e.NewValue == true)
            {
                int index = 0;
                foreach (object item in sp_Histogram.Children)
                {
                    HistogramButton button = item as HistogramButton;
                    // Top offset is 110 − emissions × 11 / 20 inside the 110-high button: 40 kg
                    // gives 110 − 22 = 88, 200 gives 0, and more than 200 gives a negative offset.
                    button.Margin = new Thickness(11, 110 - (App.wrapper.AvgPowerConsumptionList[index++].CarbonEmissions * 11 / 20), 0, 0);

                    if (button.IsCheck)
                    {
                        AvgPowerConsumption avgPC = App.wrapper.AvgPowerConsumptionList[(int)button.Tag - 1];
                        GeneratePieChartDataSource(avgPC);
                    }
                }
            }
        }

        /// <summary>
        /// Filled in the same order in which the buttons are added to sp_Histogram.
        /// </summary>
        HistogramButton[] m_HistogramButtons = new HistogramButton[12];
        List<TextBlock> m_MonthTextList = new List<TextBlock>(12);

        /// <summary>
        /// Generate Histogram Button List
        /// </summary>
        /// <param name="startMonth">Start Month</param>
        /// <param name="dataArray"> Carbon Emissons Array</param>
        private void GenerateHistogramButtonList(int startMonth, AvgPowerConsumption[] dataArray)
        {
            // The first button is set up outside the loop with Tag = startMonth, and the loop
            // gives button i the month startMonth + i wrapped into 1–12. With the 1 the
            // constructor passes, the Tags are simply 1 to 12.
            m_HistogramButtons[0] = new HistogramButton()
            {
                Width = 34,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 110,
                Margin = new Thickness(11, 110 - (dataArray[0].CarbonEmissions * 11 / 20), 0, 0)
            };
            m_HistogramButtons[0].Click += new RoutedEventHandler(buttonHistogram_Click);
            m_HistogramButtons[0].Tag = startMonth;
            m_HistogramButtons[0].ToolTip = string.Format("{0}{1:F2}kg\r\n{2}{3:F2}kg", Application.Current.FindResource("PowerSE_HistogramTip_Front"), dataArray[0].CarbonEmissions, Application.Current.FindResource("PowerSE_HistogramTip_Back"), dataArray[0].CarbonEmissionsReduced);
            sp_Histogram.Children.Add(m_HistogramButtons[0]);

            for (int i = 1; i < m_HistogramButtons.Length; ++i)
            {
                int month = startMonth + i;
                m_HistogramButtons[i] = new HistogramButton()
                {
                    Width = 34,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Height = 110,
                    Margin = new Thickness(11, 110 - (dataArray[i].CarbonEmissions * 11 / 20), 0, 0)
                };
                m_HistogramButtons[i].Click += new RoutedEventHandler(buttonHistogram_Click);
                m_HistogramButtons[i].Tag = month > 12 ? month - 12 : month;
                m_HistogramButtons[i].ToolTip = string.Format("{0}{1:F2}kg\r\n{2}{3:F2}kg", Application.Current.FindResource("PowerSE_HistogramTip_Front"), dataArray[i].CarbonEmissions, Application.Current.FindResource("PowerSE_HistogramTip_Back"), dataArray[i].CarbonEmissionsReduced);
                sp_Histogram.Children.Add(m_HistogramButtons[i]);
            }
        }

        /// <summary>
        /// Histogram Button Clik Event Handler
        /// </summary>
        void buttonHistogram_Click(object sender, RoutedEventArgs e)
        {
            // Radio-style selection: every button is unchecked before the clicked one is checked,
            // so only one stays checked.
            foreach (object item in sp_Histogram.Children)
            {
                HistogramButton button = item as HistogramButton;
                button.IsCheck = false;
            }
            HistogramButton hb = sender as HistogramButton;
            hb.IsCheck = true;

            // The Tag month selects the record, so Tag 3 reads list entry 2; the label to
            // highlight is chosen by the button's position in sp_Histogram instead.
            AvgPowerConsumption avgPC = App.wrapper.AvgPowerConsumptionList[(int)hb.Tag - 1];
            GeneratePieChartDataSource(avgPC);

            HistogramSelected(sp_Histogram.Children.IndexOf(hb));
        }

        private void HistogramSelected(int index)
        {
            // Clears the previous highlight from every label before the chosen one is enlarged.
            foreach (TextBlock tb in m_MonthTextList)
            {
                tb.Foreground = Brushes.White;
                tb.RenderTransform = null;
            }

            TextBlock curTb = m_MonthTextList[index];
            curTb.Foreground = Application.Current.FindResource("WordLightingBrush") as Brush;
            // Scales to 1.5× around the label's horizontal centre and a quarter of its height,
            // measured from its current rendered size.
            curTb.RenderTransform = new ScaleTransform(1.5, 1.5, curTb.RenderSize.Width * 0.5, curTb.RenderSize.Height * 0.25);
        }


        /// <summary>
        /// Generate Data for PieChart
        /// </summary>
        /// <param name="avgPC">AvgPowerConsumption</param>
        private void GeneratePieChartDataSource(AvgPowerConsumption avgPC)
        {
            // Builds a fresh list on each call. A plan appears only when its ratio is positive, so
            // a month without use of a plan gets no zero-size slice.
            List<PieChartData> dataArray = new List<PieChartData>();

            if (avgPC.gamePlanRatio > 0)
            {
                dataArray.Add(new PieChartData()
                {
                    Value = avgPC.gamePlanRatio,
                    Hours = (int)avgPC.HoursGame,
                    ModeName = Application.Current.FindResource("PowerPlan_Game") as string,
                    Index = 0
                });
            }

            if (avgPC.webPlanRatio > 0)
            {
                dataArray.Add(new PieChartData()
                {
                    Value = avgPC.webPlanRatio,
                    Hours = (int)avgPC.HoursWeb,
                    ModeName = Application.Current.FindResource("PowerPlan_News") as string,
                    Index = 1
                });
            }
            if (avgPC.mediaPlanRatio > 0)
            {
                dataArray.Add(new PieChartData()
                {
                    Value = avgPC.mediaPlanRatio,
                    Hours = (int)avgPC.HoursMedia,
                    ModeName = Application.Current.FindResource("PowerPlan_Video") as string,
                    Index = 2
                });
            }
            if (avgPC.officePlanRatio > 0)
            {
                dataArray.Add(new PieChartData()
                {
                    Value = avgPC.officePlanRatio,
                    Hours = (int)avgPC.HoursOffice,
                    ModeName = Application.Current.FindResource("PowerPlan_WorkingStudy") as string,
                    Index = 3
                });

            }
            if (avgPC.userDefinedPlanRatio > 0)
            {
                dataArray.Add(new PieChartData()
                {
                    Value = avgPC.userDefinedPlanRatio,
                    Hours = (int)avgPC.HoursUserDefined,
                    ModeName = Application.Current.FindResource("PowerPlan_Custom") as string,
                    Index = 4
                });
            }

            // Replacing the DataContext swaps the whole slice set at once; the two labels show the
            // same month's emissions reduced, to two decimals, and its tree count.
            piePlotter.DataContext = dataArray;
            lb_CarbonCount.Content = string.Format("{0:F2}", avgPC.CarbonEmissionsReduced);
            lb_TreeCount.Content = string.Format("{0}", avgPC.TreeCount);
        }

        void PowerSaveEffectiveness_Loaded(object sender, RoutedEventArgs e)
        {
            // The control stays hidden after loading, and a later change to visible runs the
            // IsVisibleChanged refresh.
            this.Visibility = Visibility.Collapsed;
            int curYear = 0;
            AvgPowerConsumption[] dataArray = App.wrapper.AvgPowerConsumptionList;
            int startMonthIndex = 0, curMonthIndex = 0;
            // Scans every record, and the last match wins when a month repeats. curMonthIndex is
            // the position of the current calendar month, and startMonthIndex the position of
            // January, whose Year names the label. If nothing matches, both indexes and curYear
            // stay 0.
            for(int i = 0 ; i < dataArray.Length ; i ++)
            {
                if (dataArray[i].Month == DateTime.Now.Month)
                {
                    curMonthIndex = i;
                }

                if (dataArray[i].Month == 1)
                {
                    startMonthIndex = i;
                    curYear = dataArray[i].Year;
                }
            }        
            Thickness t = tb_CurYear.Margin;
            // Each histogram column is 45 pixels wide (34 width plus 11 left margin), so the year
            // label moves to January's column: startMonthIndex 3 shifts it by 3 × 45 + 10 = 145.
            t.Left += startMonthIndex * 45 + 10;
            tb_CurYear.Margin = t;
            tb_CurYear.Text = curYear + Application.Current.FindResource("Year").ToString();

            // Simulates a click on the current month's button, so the checked state, pie and label
            // highlight start on this month; the null event args are never read.
            this.buttonHistogram_Click(sp_Histogram.Children[curMonthIndex], null);
        }
    }
}
