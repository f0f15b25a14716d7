using System.Windows;
using System.Globalization;
using System.Windows.Data;
using System;
using System.Diagnostics;
using System.Text;

namespace Priveria.WPF.DataBinding.Conversion
{
    /// <summary>
    /// Simple IValueConverter & IMultiValueConverter implementation which
    /// formats a value or values using a specified format string. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Generally, <see cref="System.Windows.Data.BindingBase.StringFormat"/> is preferred but it
    /// is only available on .NET 3.5 SP1 and later and is not useful with a LiteralControl.
    /// You can also use string.Format directly.
    /// </para>
    /// <para>
    /// This converter was created when .NET 3.5 SP1 was extremely new and StringFormat 
    /// was too risky for production-ready code.
    /// </para>
    /// </remarks>
    [ValueConversion(typeof(object), typeof(string))]
    public class StringFormatConverter : IValueConverter, IMultiValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.Convert(new object[] { value }, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // We don't support binding with OneWayToSource or TwoWay modes
            Trace.TraceError("StringFormatConverter: does not support TwoWay or OneWayToSource bindings.");
            return DependencyProperty.UnsetValue;
        }
        #endregion

        #region IMultiValueConverter Members
        /// <summary>
        /// An exception, for example from a bad format string or too few values, is traced and
        /// yields UnsetValue, so the binding falls back instead of throwing.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string formatString = parameter == null ? null : parameter.ToString();
                // With no format, the values are concatenated: three values give "{0}{1}{2}".
                if (string.IsNullOrEmpty(formatString))
                {
                    //no specific format string provided, default to concatenating the arguments
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < values.Length; i++)
                    {
                        builder.Append("{" + i + "}");
                    }
                    formatString = builder.ToString();
                }
                // Formats with the current thread culture, not the culture argument.
                return string.Format(formatString, values);
            }
            catch (Exception ex)
            {
                Trace.TraceError("StringFormatConverter({0}): {1}", parameter, ex.Message);
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // We don't support binding with OneWayToSource or TwoWay modes
            Trace.TraceError("StringFormatConverter: does not support TwoWay or OneWayToSource bindings.");
            return null;
        }
        #endregion IMultiValueConverter Members
    }
}
