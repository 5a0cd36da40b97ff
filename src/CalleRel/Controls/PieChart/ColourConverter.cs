using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using BaseWPFHelpers;

namespace CalleRel.Controls.PieChart
{
    [ValueConversion(typeof(object), typeof(Brush))]
    public class ColourConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Value must be a FrameworkElement whose Tag is the data item and that sits inside a
        /// ListBoxItem within a Legend; otherwise a cast or lookup fails.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FrameworkElement frameworkElement = (FrameworkElement)value;
            object item = frameworkElement.Tag;

            ///This allows us to get hold of the items index, which then allows us to retrieve the corresponding colour index.
            ///If we were using a list box to display our objects then we could use a FindAncestor RelativeSource binding
            ///to get hold of the ListBoxItem, which we could then use itemsControl.ItemContainerGenerator.IndexFromContainer(container)
            ///to get its index. However the ListBoxItems are not directly available so we need to get hold of them another way

            DependencyObject container = Helpers.FindElementOfTypeUp(frameworkElement, typeof(ListBoxItem));
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            Legend legend = (Legend)Helpers.FindElementOfTypeUp(itemsControl, typeof(Legend));
            CollectionView items = (CollectionView)CollectionViewSource.GetDefaultView(itemsControl.DataContext);
            // The index comes from the item's position in the default view of the items'
            // DataContext, keeping legend colours aligned with slices.
            int index = items.IndexOf(item);

            if (legend.ColorSelector != null)
            {
                return legend.ColorSelector.SelectBrush(item, index);
            }
            else
            {
                // Fallback colour when the legend has no selector.
                return Brushes.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter; converting a brush back is not supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
