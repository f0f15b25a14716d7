using System;
using System.Globalization;

namespace Priveria.WPF.MVVM.Validation
{
    public static class NumericValidation
    {
        public static readonly string ErrorCode_OutOfRange = "OutOfRange";
        public static readonly string ErrorCode_NumberContainsFraction = "NumberContainsFraction";
        public static readonly string ErrorCode_NotANumber = "NotANumber";
        public static readonly string ErrorCode_IsEmpty = "IsEmpty";

        /// <summary>
        ///     Validates an integer property
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="emptyIsAllowed">Set to true to allow an empty value</param>
        /// <param name="fractionIsAllowed">Set to true to allow a fractional value</param>
        /// <param name="minimumValue">The minimum value this property must equal, or NaN for no minimum</param>
        /// <param name="maximumValue">The maximum value this property must equal, or NaN for no maximum</param>
        /// <param name="cultureInfo">The culture info to display, which defaults to the current culture if null</param>
        /// <returns></returns>
        public static bool Validate(ViewModelErrorCollection errors, string propertyName, object value,
            bool emptyIsAllowed = false, bool fractionIsAllowed = false, double minimumValue = double.NaN,
            double maximumValue = double.NaN, CultureInfo cultureInfo = null)
        {
            bool valid = true;

            // Validate Properties
            ViewModelPropertyErrors propertyErrors = errors.GetOrCreateErrors(propertyName);
            // Earlier errors for this property are dropped, so the result reflects only this
            // value.
            propertyErrors.Clear();

            // Anything whose ToString is empty counts as empty, not only null.
            if (value == null || value.ToString().Length == 0)
            {
                if (emptyIsAllowed)
                    return true;

                propertyErrors.Add(ErrorCode_IsEmpty, "This field is required. You must enter a number");

                return false;
            }

            double doubleValue;

            // Parsing uses the current thread culture, not cultureInfo, which is used only for
            // formatting messages. NaN and infinity would pass every range and fraction check, so
            // they are refused here.
            if (!double.TryParse(value.ToString(), out doubleValue) || double.IsNaN(doubleValue) || double.IsInfinity(doubleValue))
            {
                propertyErrors.Add(ErrorCode_NotANumber, "You must enter a valid number");
                return false;
            }

            // The tolerance absorbs binary rounding. Example: 3.00000001 passes as whole and 3.5
            // fails.
            if (!fractionIsAllowed && Math.Abs(doubleValue%1) > 0.0000001)
            {
                propertyErrors.Add(ErrorCode_NumberContainsFraction, "You must enter whole numbers only. Fractions are not allowed.");
                valid = false;
            }

            // Bounds are inclusive, and NaN disables a bound. Example: with min 1 and max 10, both
            // 1 and 10 pass and 11 fails.
            if ((double.IsNaN(maximumValue) == false && doubleValue > maximumValue) ||
                (double.IsNaN(minimumValue) == false && doubleValue < minimumValue))
            {
                propertyErrors.Add(Validate_GetOutOfRangeError(doubleValue, minimumValue, maximumValue, emptyIsAllowed, fractionIsAllowed,
                    cultureInfo));
                // The fraction and range errors can both be recorded for one value; neither stops
                // the other check.
                valid = false;
            }

            return valid;
        }

        private static ViewModelPropertyError Validate_GetOutOfRangeError(double value, double minimumValue, double maximumValue,
            bool emptyIsAllowed, bool fractionIsAllowed, CultureInfo cultureInfo)
        {
            // Callers only get here after one bound was crossed, so both being NaN means the
            // arguments do not agree.
            if (double.IsNaN(maximumValue) && double.IsNaN(minimumValue))
                throw new InvalidOperationException("Cannot build an Out of Range validation message. There are no minimum or maximum values set for the Validation Rule");

            // One of the values is set, but not the other
            if (double.IsNaN(minimumValue))
                return new ViewModelPropertyError(ErrorCode_OutOfRange,
                    string.Format("You must enter a number less than {0}", Validate_GetFormattedNumber(maximumValue,
                        fractionIsAllowed, cultureInfo)));

            if (double.IsNaN(maximumValue))
                return new ViewModelPropertyError(ErrorCode_OutOfRange,
                    string.Format("You must enter a number greater than {0}",
                        Validate_GetFormattedNumber(minimumValue, fractionIsAllowed, cultureInfo)));

            return new ViewModelPropertyError(ErrorCode_OutOfRange,
                string.Format("You must enter a number between {0} and {1}",
                    Validate_GetFormattedNumber(minimumValue, fractionIsAllowed, cultureInfo),
                    Validate_GetFormattedNumber(maximumValue, fractionIsAllowed, cultureInfo)));
        }

        private static string Validate_GetFormattedNumber(double value, bool fractionIsAllowed,
            CultureInfo cultureInfo)
        {
            // Example: 1500 shows as "1,500" with N0, or "1,500.00" with N, in an English culture;
            // a null culture uses the current one.
            return fractionIsAllowed ? value.ToString("N", cultureInfo) : value.ToString("N0", cultureInfo);
        }
    }
}
