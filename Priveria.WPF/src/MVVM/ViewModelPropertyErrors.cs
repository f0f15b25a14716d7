/*
 * Keeps the validation errors for one property, keyed by error code with at most one error per
 * code, and joins their messages into display text.
 */
using System.Collections.ObjectModel;
using System.Text;

namespace Priveria.WPF.MVVM
{
    public sealed class ViewModelPropertyErrors : KeyedCollection<string, ViewModelPropertyError>
    {
        public ViewModelPropertyErrors(string propertyName)
            : base()
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }

        protected override string GetKeyForItem(ViewModelPropertyError item)
        {
            return item.Code;
        }

        public void Add(string errorCode, string errorMessage)
        {
            // A second error with an existing code is ignored rather than throwing, unlike the
            // inherited Add overload.
            if (Contains(errorCode))
                return;

            base.Add(new ViewModelPropertyError(errorCode, errorMessage));
        }

        public string GetText(string errorFormat = "{0}", string errorSeparator = "\n")
        {
            // Returns null, not an empty string, when the property has no errors.
            if (this.Count == 0)
                return null;

            StringBuilder errorTextBuilder = new StringBuilder();
            int errorNum = 0;
            foreach (ViewModelPropertyError error in this)
            {
                // The separator goes only between entries; e.g. the messages "Required" and "Too
                // long" with the format "- {0}" give "- Required\n- Too long".
                if (errorNum > 0)
                    errorTextBuilder.Append(errorSeparator);

                errorTextBuilder.AppendFormat(errorFormat, error.Message);
                errorNum++;
            }

            return errorTextBuilder.ToString();
        }
    }

    public class ViewModelPropertyError
    {
        public ViewModelPropertyError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; set; }

        public string Message { get; set; }
    }
}
