using System.Windows;
using System.Windows.Controls;
using CalleRel.CalleRel.PieChart;

namespace CalleRel.Controls.PieChart
{
    /// <summary>
    /// A pie of the items in its DataContext beside their legend. PlottedProperty names the item
    /// property that sizes each slice; ColorSelector colours slices and legend alike. Both are
    /// inherited by the plotter and the legend inside.
    /// </summary>
    public class PieChartLayout : UserControl
    {
        public static readonly DependencyProperty PlottedPropertyProperty =
            DependencyProperty.RegisterAttached("PlottedProperty", typeof(string), typeof(PieChartLayout),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty ColorSelectorProperty =
            DependencyProperty.RegisterAttached("ColorSelector", typeof(IColorSelector), typeof(PieChartLayout),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetPlottedProperty(DependencyObject element)
        {
            return (string)element.GetValue(PlottedPropertyProperty);
        }

        public static void SetPlottedProperty(DependencyObject element, string value)
        {
            element.SetValue(PlottedPropertyProperty, value);
        }

        public static IColorSelector GetColorSelector(DependencyObject element)
        {
            return (IColorSelector)element.GetValue(ColorSelectorProperty);
        }

        public IColorSelector ColorSelector
        {
            get { return GetColorSelector(this); }
            set { SetValue(ColorSelectorProperty, value); }
        }

        public PieChartLayout()
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(new PiePlotter() { Width = 120, Height = 120, Margin = new Thickness(10) });
            panel.Children.Add(new Legend() { VerticalAlignment = VerticalAlignment.Center });
            Content = panel;
        }
    }
}
