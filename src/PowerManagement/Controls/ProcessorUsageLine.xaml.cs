/*
 * Draws a live processor-usage graph as 13 joined line segments on a canvas, newest sample at the
 * right. A DispatcherTimer ticking once a second shifts a history of 14 percentages, takes the
 * newest from App.wrapper.ProcessUsage, copies it to ProcessorUsage and moves each segment's end
 * points to match. If a tick throws, the timer stops and the gadget's CPU text shows an error
 * resource with the usage text collapsed.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace PowerManagement.Controls
{
    /// <summary>
    /// ProcessorUsageLine.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessorUsageLine : UserControl
    {
        /// <summary>
        /// Segment i spans x = 117 - 9i to 117 - 9(i+1), e.g. segment 0 runs from 117 to 108 and
        /// segment 12 from 9 to 0.
        /// </summary>
        System.Windows.Shapes.Line[] m_ProcessorUsageLineArray = new System.Windows.Shapes.Line[LINE_COUNT];
        DispatcherTimer m_OneSecTickTimer = new DispatcherTimer();
        const int LINE_COUNT = 13;
        /// <summary>
        /// One more point than segments: segment i joins sample i to sample i+1, index 0 being
        /// newest.
        /// </summary>
        int[] m_ProcessorUsagePointArray = new int[LINE_COUNT + 1];

        /// <summary>
        /// 当前CPU占有率
        /// </summary>
        public int ProcessorUsage;

        /// <summary>
        /// 每秒刷新的定时器
        /// </summary>
        public DispatcherTimer OneSecTickTimer
        {
            get { return m_OneSecTickTimer; }
        }

        /// <summary>
        /// 初始化CPU占有率折线显示
        /// </summary>
        public ProcessorUsageLine()
        {
            InitializeComponent();
            //------生成13个Line并设置其初始坐标---------
            m_OneSecTickTimer.Interval = new TimeSpan(0, 0, 1);
            m_OneSecTickTimer.Tick += new EventHandler(m_OneSecTickTimer_Tick);
            //循环创造折线
            for (int i = 0; i < m_ProcessorUsageLineArray.Length; i++)
            {
                // Every segment starts flat at y = 61, the level that the tick maps to 0 percent.
                m_ProcessorUsageLineArray[i] = new System.Windows.Shapes.Line()
                {
                    Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 182, 255)),
                    StrokeThickness = 2,
                    Y1 = 61,
                    X1 = 117 - i * 9,
                    Y2 = 61,
                    X2 = 117 - (i + 1) * 9
                };
                cvs_ProcessorUsage.Children.Add(m_ProcessorUsageLineArray[i]);
            }
            // Drawing starts as soon as the control is built.
            m_OneSecTickTimer.IsEnabled = true;
        }

        #region 绘制折线图
        /// <summary>
        /// 每秒刷新折线图
        /// </summary>
        void m_OneSecTickTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // All segments are removed and added back each tick.
                cvs_ProcessorUsage.Children.Clear();
                // Copies from the end toward the start so no sample is overwritten before it
                // moves; the one at index 13 falls off.
                for (int i = LINE_COUNT - 1; i > -1; i--)
                {
                    this.m_ProcessorUsagePointArray[i + 1] = this.m_ProcessorUsagePointArray[i];
                }
                m_ProcessorUsagePointArray[0] = App.wrapper.ProcessUsage;
                ProcessorUsage = m_ProcessorUsagePointArray[0];
                //循环绘制折线图的各个点,每过一秒，数据更新
                for (int i = 0; i < LINE_COUNT; i++)
                {
                    // Maps a percentage to y with 61 at 0 and 0 at 100, e.g. 50 gives 61 - 30.5 =
                    // 30.5.
                    m_ProcessorUsageLineArray[i].Y1 = (float)(61 - 61 * m_ProcessorUsagePointArray[i] * 0.01f);
                    m_ProcessorUsageLineArray[i].X1 = 117 - i * 9;
                    m_ProcessorUsageLineArray[i].Y2 = (float)(61 - 61 * m_ProcessorUsagePointArray[i + 1] * 0.01f);
                    m_ProcessorUsageLineArray[i].X2 = 117 - (i + 1) * 9;
                    cvs_ProcessorUsage.Children.Add(m_ProcessorUsageLineArray[i]);
                }
            }
            catch
            {
                //如果发生异常，则取消定时器
                this.m_OneSecTickTimer.IsEnabled = false;
                // The error is shown on the gadget obtained from the ContextMenuGenerater
                // instance.
                Gadget gadget = ContextMenuGenerater.GetInstance().Gadget as Gadget;
                gadget.tb_CPUDesc.Text = Application.Current.FindResource("Gadget_CPUError").ToString();
                gadget.tb_ProcessorUsage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion 绘制折线图
    }
}
