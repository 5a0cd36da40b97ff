/*
 * Picks a pie-slice brush by position. SelectBrush cycles through the Brushes array, which is a
 * dependency property so it can be set from XAML or a binding, and returns black when no brushes
 * are set.
 */
using System.Windows;
using System.Windows.Media;
using BaseWPFHelpers;
using CalleRel.CalleRel.PieChart;

namespace CalleRel.Controls.PieChart
{
    public class IndexedColourSelector : DependencyObject, IColorSelector
    {
        public static readonly DependencyProperty BrushesProperty =
            DependencyProperty.Register("Brushes", typeof(Brush[]), typeof(IndexedColourSelector),
            new UIPropertyMetadata());

        // Public

        public Brush[] Brushes
        {
            get { return (Brush[])GetValue(BrushesProperty); }
            set { SetValue(BrushesProperty, value); }
        }

        public System.Windows.Media.Brush SelectBrush(object item, int index)
        {
            if (Brushes == null || Brushes.Length == 0)
                return System.Windows.Media.Brushes.Black;

            // The index wraps so that colours repeat. For example, with three brushes, index 4
            // gives Brushes[1].
            return Brushes[index % Brushes.Length];
        }

    }


}
