/*
 * Holds a throttle setting two ways: a string dependency property that WPF bindings and styles can
 * target, and a plain property with no change notification; setting one leaves the other
 * unchanged.
 */
using System.Windows.Controls;
using System.Windows;



namespace PowerManagement.Controls
{
    public class CPUThrottleDp : DependencyObject
    {
        public static readonly DependencyProperty CPUThrottleProperty =
            DependencyProperty.Register("CPUThrottle",
            typeof(string), typeof(CPUThrottleDp)
            );

        public string CPUThrottle
        {
            get { return (string)GetValue(CPUThrottleProperty); }
            set { SetValue(CPUThrottleProperty, value); }
        }

        public Valravia.PowerManagement.Common.PROCESSOR_THROTTLE Throttle { set; get; }
    }
}
