/*
 * Labelled slider that shows its current value as whole-number text followed by a unit. Callers
 * move the slider with SetValue. Once Loaded has attached the ValueChanged handler, slider moves
 * update CurValue, whose setter refreshes the text; SetValue calls made before Loaded do not reach
 * CurValue. SliderMin and SliderMax set the inner slider's range directly, and IsFuncEnable swaps
 * the slider and value text for a disabled message. The ValueChanged handling, CurValue and the
 * text formatting are virtual so a subclass can map slider positions to other units.
 */
using System.Windows;
using System.Windows.Controls;
using PowerManagement.Styles;
using System.Windows.Threading;

/// <summary>
/// 这个控件的标题显示Description（自己设定）的内容
/// 另外，控件中有一个文本框，显示滑动条当前值
/// </summary>
namespace PowerManagement.Controls
{
    public partial class SliderControl : UserControl
    {
        public SliderValueChanged OnValueChanged;
        public delegate void SliderValueChanged(double newValue);

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(SliderControl));

        public static readonly DependencyProperty MaxValueProperty =
             DependencyProperty.Register("MaxValue", typeof(int), typeof(SliderControl));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(SliderControl));
    
        /// <summary>
        /// Value last reported by the slider, in whatever units the ValueChanged handler stores.
        /// Subclasses read it directly when formatting text.
        /// </summary>
        protected double m_CurValue;

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        /// <summary>
        /// Setting CurValue only stores the value and redisplays it; it does not move the slider.
        /// </summary>
        public virtual double CurValue
        {
            get { return m_CurValue; }
            set
            {
                m_CurValue = value;
                SetTextblockValue();
            }
        }

        public virtual void SetValue(double value)
        {
            sl_CustomSlider.Value = value;
        }

        /// <summary>
        /// Write-only, and applied straight to the inner slider rather than through the MinValue
        /// and MaxValue dependency properties.
        /// </summary>
        public double SliderMin
        {
            set { this.sl_CustomSlider.Minimum = value; }
        }

        public double SliderMax
        {
            set { this.sl_CustomSlider.Maximum = value; }
        }

        /// <summary>
        /// Write-only. False hides the slider and value text and shows the disabled message; true
        /// restores them.
        /// </summary>
        public bool IsFuncEnable
        {
            set
            {
                if (!value)
                {
                    this.sl_CustomSlider.Visibility = Visibility.Collapsed; // 禁用该功能
                    this.tb_FuncDisable.Visibility = Visibility.Visible;
                    this.tb_Value.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tb_FuncDisable.Visibility = Visibility.Collapsed; // 带有该功能
                    this.sl_CustomSlider.Visibility = Visibility.Visible;
                    this.tb_Value.Visibility = Visibility.Visible;
                }
            }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public static readonly DependencyProperty UnitProperty =
          DependencyProperty.Register("Unit", typeof(string), typeof(SliderControl));
     
        public SliderControl()
        {
            this.InitializeComponent();
            this.Loaded += SliderControl_Loaded;

            tb_Value.IsEnabledChanged += new DependencyPropertyChangedEventHandler(tb_Value_IsEnabledChanged);
        }

        /// <summary>
        /// Dims the value text to 40% opacity while it is disabled and restores full opacity when
        /// it is enabled again.
        /// </summary>
        void tb_Value_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                this.tb_Value.Opacity = 0.4;
            }
            else
            {
                this.tb_Value.Opacity = 1;
            }
        }

        /// <summary>
        /// Description is copied into the title only here, so a later change to it is not shown.
        /// Attaching the ValueChanged handler here means slider moves before Loaded are ignored.
        /// </summary>
        void SliderControl_Loaded(object sender, RoutedEventArgs e)
        {
            tb_Description.Text = Description;
            SetTextblockValue();
            sl_CustomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sl_CustomSlider_ValueChanged);
        }

        protected virtual void sl_CustomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CurValue = e.NewValue;
        }

        /// <summary>
        /// For example, 12.9 with Unit "min" shows "12 min".
        /// </summary>
        protected virtual void SetTextblockValue()
        {
            // 不要显示有小数点后的数, 也不要四舍五入
            tb_Value.Text = ((int)m_CurValue).ToString() + " " + Unit;
        }
    }
}
