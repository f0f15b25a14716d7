/*
 * Turns a bound Color or hex string into a new SolidColorBrush for one-way bindings. Null yields a
 * fully transparent brush, any other type throws, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Priveria.WPF.DataBinding.Conversion
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x00, 0x00, 0x00, 0x00));
            if (value is System.Windows.Media.Color) return new SolidColorBrush((System.Windows.Media.Color)value);
            if (value is string) return new SolidColorBrush(Parse((string)value));

            throw new NotSupportedException("ColorToBurshConverter only supports converting from Color and String");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }

        /// <summary>
        /// Expects eight hex digits in AARRGGBB order, with an optional leading '#'. For example,
        /// "#80FF0000" gives offset 1, a=0x80, r=0xFF, g=0, b=0, which is half-transparent red. A
        /// six-digit "#FF0000" makes the last Substring run past the end and throw.
        /// </summary>
        private static System.Windows.Media.Color Parse(string color)
        {
            //ups the "#" case-sensitivity
            int offset = color.StartsWith("#") ? 1 : 0;

            byte a = Byte.Parse(color.Substring(0 + offset, 2), NumberStyles.HexNumber);
            byte r = Byte.Parse(color.Substring(2 + offset, 2), NumberStyles.HexNumber);
            byte g = Byte.Parse(color.Substring(4 + offset, 2), NumberStyles.HexNumber);
            byte b = Byte.Parse(color.Substring(6 + offset, 2), NumberStyles.HexNumber);
            //format = AARRGGBB
            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }
    }
}
