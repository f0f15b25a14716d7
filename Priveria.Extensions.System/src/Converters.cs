using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Priveria.Extensions.System
{
    public static class Converters
    {
        /// <summary>
        /// Casts a value to T. On a mismatch or null it throws an InvalidCastException when
        /// throwException is set, and otherwise returns default(T); tryCastOnly never throws.
        /// </summary>
        public static T CastTo<T>(this object value, bool throwException = true, bool tryCastOnly = false)
        {
            if (value is T)
                return (T)value;
            if (throwException && !tryCastOnly)
                throw new InvalidCastException(string.Format("Cannot cast {0} to {1}.", value == null ? "null" : value.GetType().FullName, typeof(T).FullName));
            return default(T);
        }

        /// <summary>
        /// Casts a value to T; on a mismatch the message is built from the template with the
        /// expected type as {0} and the actual type as {1}.
        /// </summary>
        public static T CastTo<T>(this object value, string errorMessageTemplate, bool throwException)
        {
            if (value is T)
                return (T)value;
            if (throwException)
                throw new InvalidCastException(string.Format(errorMessageTemplate, typeof(T), value == null ? "null" : value.GetType().ToString()));
            return default(T);
        }

        public static bool ToBool(this object value, bool defaultValue)
        {
            if (value is bool)
                return (bool)value;
            bool parsed;
            if (value is string)
                return bool.TryParse((string)value, out parsed) ? parsed : defaultValue;
            try
            {
                return value is IConvertible ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the value unchanged when it fits, otherwise cut to maxLength with the suffix appended.
        /// </summary>
        public static string Truncate(this string value, int maxLength, string suffix)
        {
            if (value == null || value.Length <= maxLength)
                return value;
            return value.Substring(0, maxLength) + suffix;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; only a local time is converted to UTC first.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime value)
        {
            if (value.Kind == DateTimeKind.Local)
                value = value.ToUniversalTime();
            return (long)(value - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// The [Description] texts of the flags set in the value, joined by the delimiter; a value
        /// of zero gives the description of its zero member.
        /// </summary>
        public static string ToStringDescription(this Enum value, string delimiter = ", ")
        {
            Type type = value.GetType();
            ulong bits = Convert.ToUInt64(value, CultureInfo.InvariantCulture);
            var names = Enum.GetValues(type).Cast<Enum>()
                .Where(flag =>
                {
                    ulong flagBits = Convert.ToUInt64(flag, CultureInfo.InvariantCulture);
                    return bits == 0 ? flagBits == 0 : flagBits != 0 && (bits & flagBits) == flagBits;
                })
                .Select(flag =>
                {
                    string name = Enum.GetName(type, flag);
                    var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(type.GetField(name), typeof(DescriptionAttribute));
                    return attribute != null ? attribute.Description : name;
                })
                .Distinct();
            return string.Join(delimiter, names);
        }
    }
}
