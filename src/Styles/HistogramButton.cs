using System.Windows;
using System.Windows.Controls;

namespace PowerManagement.Styles
{
    /// <summary>
    /// One month's bar of the effect page; IsCheck marks the month whose pie is shown.
    /// </summary>
    public class HistogramButton : Button
    {
        public static readonly DependencyProperty IsCheckProperty =
            DependencyProperty.Register("IsCheck", typeof(bool), typeof(HistogramButton), new PropertyMetadata(false));

        static HistogramButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HistogramButton), new FrameworkPropertyMetadata(typeof(HistogramButton)));
        }

        public bool IsCheck
        {
            get { return (bool)GetValue(IsCheckProperty); }
            set { SetValue(IsCheckProperty, value); }
        }
    }
}
