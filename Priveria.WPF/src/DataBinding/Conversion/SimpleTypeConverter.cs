/*
 * Binding converter that turns a value into the binding's target type through Convert.ChangeType,
 * the same way in both directions.
 */
using System;
using System.Windows.Data;
using System.Globalization;


namespace Priveria.WPF.DataBinding.Conversion
{
    public class SimpleTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Formats with the current culture; e.g. the string "42" bound to an int target gives
            // 42.
            return System.Convert.ChangeType(value, targetType, CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ChangeType(value, targetType, CultureInfo.CurrentCulture);
        }
    }
}
