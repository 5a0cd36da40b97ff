/*
 * Slider for timeouts in minutes on a non-linear 0 to 10 scale. SetValue converts minutes to a
 * slider position, and the overridden ValueChanged handler converts positions back to minutes in
 * CurValue. The getter of CurValue rounds an hour or more down to whole hours. The text shows the
 * "never" resource for 0, plain minutes below 60, and whole hours with LargeUnit from 60 up.
 */
using System.Windows;
using System.Windows.Controls;
using PowerManagement.Styles;
using Valravia.PowerManagement;

/// <summary>
/// 这个是只针对时间的滑动条
/// 使用说明：
/// 1、设置滑动条基本信息： SliderMin(滑动条最小值) SliderMax(滑动条最大值) Description(滑动条标题) IsFuncEnable(该功能有效性)
/// 2、滑动条时间设置： 设置该滑动条控件的初始值：调用函数SetValue(double value)(用户调整滑动条的位置 或 代码调整)
/// 3、获取滑动条时间： CurValue 该属性可以设置时间值(value)(代码调整，但建议不要调用该功能)，也可以获取时间值(用户调整操作)
/// </summary>
namespace PowerManagement.Controls
{
    public class TimeSliderControl : SliderControl
    {
        public static readonly DependencyProperty LargeUnitProperty =
          DependencyProperty.Register("LargeUnit", typeof(string), typeof(TimeSliderControl));

        public string LargeUnit
        {
            get { return (string)GetValue(LargeUnitProperty); }
            set { SetValue(LargeUnitProperty, value); }
        }

        public TimeSliderControl()
        {

        }

        /// <summary>
        /// 时间滑动条的刻度
        /// 滑动条值在0到5之间时，每一格为12分钟（0到60分钟）
        /// 滑动条值在5到10之间时，每一格为1小时（1到6小时）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void sl_CustomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double newValue = e.NewValue;
            // Worked examples: position 2 gives 24 minutes, and position 7 gives 60 × 7 − 240 =
            // 180 minutes. Both pieces give 60 at position 5. Positions outside 0 to 10 leave
            // CurValue unchanged.
            if (newValue >= 0 && newValue < 5)
            {
                CurValue = 12.0f * newValue;
            }
            else if (newValue >= 5 && newValue <= 10)
            {
                CurValue = 60 * newValue - 240.0f;
            }

        }

        public override double CurValue
        {

            get
            {
                if (m_CurValue < 60)
                {
                    return m_CurValue;
                }
                // m_CurValue 不是 60 的整数倍，返回 60 的整数倍的值
                else
                {
                    // An hour or more is cut down to whole hours, so a stored 150 returns 120.
                    // Below 60 the stored minutes are returned unchanged.
                    return (int)(m_CurValue / 60.0f) * 60;
                }
            }
            set
            {
                m_CurValue = value;
                SetTextblockValue();
            }
        }

        /// <summary>
        /// Inverse of the ValueChanged mapping: 36 minutes goes to position 3, and 180 minutes goes
        /// to 180 / 60 + 4 = 7. Minutes outside 0 to 360 leave the slider where it is.
        /// </summary>
        public override void SetValue(double value)
        {
            if (value >= 0 && value < 60)
            {
                sl_CustomSlider.Value = value / 12.0f;
            }
            else if (value >= 60 && value <= 360)
            {
                sl_CustomSlider.Value = value / 60.0f + 4;
            }
        }

        protected override void SetTextblockValue()
        {
            if (m_CurValue < 60)
            {
                if (m_CurValue == 0)
                {
                    // Zero minutes is shown as the "never" resource text instead of "0".
                    tb_Value.Text = Application.Current.FindResource("PPS_Never").ToString();
                }
                else
                {
                    tb_Value.Text = ((int)m_CurValue).ToString() + " " + Unit;
                }
            }
            else
            {
                // Hours are truncated, so 150 minutes shows "2" followed by LargeUnit.
                tb_Value.Text = ((int)(m_CurValue / 60.0f)).ToString() + " " + LargeUnit;
            }
        }
    }
}
