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
            // Null binds to a fully transparent brush instead of failing.
            if (value == null) return new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x00, 0x00, 0x00, 0x00));
            if (value is System.Windows.Media.Color) return new SolidColorBrush((System.Windows.Media.Color)value);
            if (value is string) return new SolidColorBrush(Parse((string)value));

            throw new NotSupportedException("ColorToBurshConverter only supports converting from Color and String");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }

        /// <summary>
        /// Needs at least eight hex digits after an optional leading '#'. Shorter text throws, and
        /// characters past the eighth digit are ignored.
        /// </summary>
        private static System.Windows.Media.Color Parse(string color)
        {
            //ups the "#" case-sensitivity
            int myOffset = color.StartsWith("#") ? 1 : 0;

            byte r = Byte.Parse(color.Substring(0 + myOffset, 2), NumberStyles.HexNumber);
            byte g = Byte.Parse(color.Substring(2 + myOffset, 2), NumberStyles.HexNumber);
            byte b = Byte.Parse(color.Substring(4 + myOffset, 2), NumberStyles.HexNumber);
            byte a = Byte.Parse(color.Substring(6 + myOffset, 2), NumberStyles.HexNumber);
            //format = AARRGGBB
            System.Windows.Media.Color col = System.Windows.Media.Color.FromArgb(r, g, b, a);
            return col;
        }
    }
}
