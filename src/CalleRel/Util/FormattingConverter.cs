/*
 * Turns a bound value into display text. When the converter parameter is a string, it is used as a
 * composite format with the binding's culture, so "{0:N1} %" turns 3.14 into "3.1 %" under en-US.
 * Otherwise the value's own ToString is used, and back-conversion throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace CalleRel.Util
{
    [ValueConversion(typeof(Object), typeof(string))]
    public class FormattingConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            if (format != null)
                return string.Format(culture, format, value);

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
