using System.Windows.Controls;
using System.Globalization;
using System;

namespace Priveria.WPF.DataBinding.Validation
{
    /// <summary>
    /// A ValidationRule for numeric input. These are useful for numeric input
    /// bound to a string property on a business object. Note that putting this 
    /// ValidationRule on a <see cref="System.Windows.Data.Binding"/> to a UI element
    /// with a non-string value (e.g. a slider that will return a proper number) doesn't
    /// makes sense and will result in unexpected validation failures.
    /// </summary>
    public class NumericValidationRule : ValidationRule
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NumericValidationRule()
        {
            // NaN turns off either bound. Bounds are exclusive in the messages but inclusive in
            // the checks: with MaximumValue 10, an input of 10 passes.
            MaximumValue = double.NaN;
            MinimumValue = double.NaN;
            //defaults to allowing empty values
            EmptyIsAllowed = true;
            //defaults to allowing fractional values
            FractionIsAllowed = true;
        }
        /// <summary>
        /// Validate the given value as a number and optionally within the optionally given range.
        /// </summary>
        /// <param name="value">The value to validate</param>
        /// <param name="cultureInfo">Culture to interpret the value</param>
        /// <returns>A ValidationResult that will cause failure if <param name="value"/> cannot be converted
        /// to a Double or if the value is out of the optionally configured range.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double doubleValue;
            // Only null and zero-length strings count as empty; whitespace goes to parsing and
            // fails.
            if (value == null || value.ToString().Length == 0)
            {
                //empty values are usually caught by simpler rules... but not always...
                return this.EmptyIsAllowed ? new ValidationResult(true, null) : new ValidationResult(false, "This field is required. You must enter a number");
            }
            else if (!Double.TryParse(value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out doubleValue)
                || Double.IsNaN(doubleValue) || Double.IsInfinity(doubleValue))
            {
                //not a valid float, read in the binding's culture; NaN and infinity are no numbers to range check
                return new ValidationResult(false, "You must enter a valid number");
            }
            else if (!FractionIsAllowed && Math.Abs(doubleValue % 1.0) > 1e-07)
            {
                //value includes a fraction
                return new ValidationResult(false, "You must enter whole numbers only. No fractions are allowed!");
            }
            if (!Double.IsNaN(MaximumValue) && doubleValue > MaximumValue)
            {
                //out of range
                return GetOutOfRangeResult(doubleValue, cultureInfo);
            }
            else if (!Double.IsNaN(MinimumValue) && doubleValue < MinimumValue)
            {
                //out of range
                return GetOutOfRangeResult(doubleValue, cultureInfo);
            }
            //valid number and either not range limited or was within the limits
            return new ValidationResult(true, null);
        }

        private ValidationResult GetOutOfRangeResult(double value, CultureInfo cultureInfo)
        {
            if (Double.IsNaN(MaximumValue) && Double.IsNaN(MinimumValue)) 
            { 
                throw new InvalidOperationException("Cannot build an Out of Range validation message. There are no minimum or maximum values set for the Validation Rule"); 
            }
            else if (Double.IsNaN(MinimumValue))
            {
                return new ValidationResult(false, String.Format("You must enter a number less than {0}", GetFormattedNumber(this.MaximumValue, cultureInfo)));
            }
            else if (Double.IsNaN(MaximumValue))
            {
                return new ValidationResult(false, String.Format("You must enter a number greater than {0}", GetFormattedNumber(this.MinimumValue, cultureInfo)));
            }
            return new ValidationResult(false, String.Format("You must enter a number between {0} and {1}", GetFormattedNumber(MinimumValue, cultureInfo), GetFormattedNumber(MaximumValue, cultureInfo)));
        }

        private string GetFormattedNumber(double value, CultureInfo cultureInfo)
        {
            // N0 shows limits as whole numbers, so a fractional limit of 2.5 is shown rounded when
            // fractions are not allowed.
            if (!this.FractionIsAllowed)
            {
                return value.ToString("N0", cultureInfo);
            }
            return value.ToString("N", cultureInfo);
        }

        #region Properties
        /// <summary>
        /// True to allow empty or null values
        /// </summary>
        public bool EmptyIsAllowed { get; set; }
        /// <summary>
        /// True to allow numbers with fractional component, false to only allow whole numbers (e.g. 1, 2, 3 but not 3.5 or 7.17)
        /// </summary>
        public bool FractionIsAllowed { get; set; }
        /// <summary>
        /// Maximum value allowed. Values less than this value are considered valid. Set to Double.NaN to disable
        /// maximum check.
        /// </summary>
        public double MaximumValue { get; set; }
        /// <summary>
        /// Minimum value allowed. Values greater than this value are considered valid
        /// </summary>
        public double MinimumValue { get; set; }
        #endregion //Properties
    }
}
