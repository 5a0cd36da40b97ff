/*
 * Converts a legend entry's TextBlock into the value shown beside it. The TextBlock's Tag holds
 * the data item. The converter walks up the visual tree to the ListBoxItem, then to its owning
 * ItemsControl, then to the enclosing Legend, and reads from the Legend which property is plotted.
 * It then reads that property from the item through TypeDescriptor. Only one-way conversion is
 * supported.
 */
using System;
using System.Windows.Data;
using System.ComponentModel;
using BaseWPFHelpers;
using System.Windows.Controls;
using System.Windows;

namespace CalleRel.Controls.PieChart
{
    [ValueConversion(typeof(Object), typeof(string))]
    public class LegendConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must pass the TextBlock itself rather than its text, because the cast
            // needs the element to start the tree walk.
            TextBlock textBlock = (TextBlock)value;
            object item = textBlock.Tag;

            DependencyObject itemContainer = Helpers.FindElementOfTypeUp(textBlock, typeof(ListBoxItem));
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(itemContainer);
            Legend legend = (Legend)Helpers.FindElementOfTypeUp(itemsControl, typeof(Legend));
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
            // The property is looked up by name, so PlottedProperty must name a public property of
            // the item's type. For an unknown name the collection's indexer returns null.
            return properties[legend.PlottedProperty].GetValue(item);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
