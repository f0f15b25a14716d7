using System;
using System.Collections.ObjectModel;

namespace Priveria.WPF.MVVM
{
    /// <summary>
    /// Expected to validate the named property and fill the error collection as a side effect.
    /// </summary>
    public delegate bool ViewModelPropertyValidationDelegate(string propertyName);

    /// <summary>
    /// Per-property error cache keyed by property name; a missing entry means the property has not
    /// been validated yet, while an empty entry means it passed.
    /// </summary>
    public class ViewModelErrorCollection : KeyedCollection<string, ViewModelPropertyErrors>
    {
        protected override string GetKeyForItem(ViewModelPropertyErrors item)
        {
            return item.PropertyName;
        }

        /// <summary>
        /// Clears the error cache for a property, signifying that the property's validation status should be refreshed
        /// </summary>
        public void FlagPropertyRequiresValidation(string propertyName)
        {
            // Removing the entry, not clearing it, is what marks the status unknown again.
            Remove(propertyName);
        }

        /// <summary>
        /// Gets errors for a property (creates a new collection if it's not already defined)
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public ViewModelPropertyErrors GetOrCreateErrors(string propertyName)
        {
            // Creating the entry also marks the property as validated.
            if (!Contains(propertyName))
                Add(new ViewModelPropertyErrors(propertyName));

            return this[propertyName];
        }

        /// <summary>
        /// Adds an error for a property (unless an identical error already exists)
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="error"></param>
        public void AddError(string propertyName, ViewModelPropertyError error)
        {
            var errors = GetOrCreateErrors(propertyName);

            // Errors are unique by code; a later message with the same code is dropped, not
            // replaced.
            if (errors.Contains(error.Code)) // If this code already exists, do nothing.
                return;

            errors.Add(error);
        }

        /// <summary>
        /// Adds an error for a property (unless an identical error already exists)
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        public void AddError(string propertyName, string errorCode, string errorMessage)
        {
            var errors = GetOrCreateErrors(propertyName);

            if (errors.Contains(errorCode)) // If this code already exists, do nothing.
                return;

            errors.Add(new ViewModelPropertyError(errorCode, errorMessage));
        }

        /// <summary>
        /// Removes an error for a property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="errorCode"></param>
        public void RemoveError(string propertyName, string errorCode)
        {
            // An empty entry is added so the property is recorded as validated with no errors.
            if (!Contains(propertyName)) // if there are no errors for this property already, we're done,
            {
                Add(new ViewModelPropertyErrors(propertyName));
                return;
            }

            var errors = this[propertyName];
            if (!errors.Contains(errorCode)) // if there are no errors with this specific code, we're done.
                return;

            errors.Remove(errorCode);
        }

        /// <summary>
        /// Clears all errors for a property (e.g. for once a property passed validation)
        /// </summary>
        public void RemoveAllErrors(string propertyName)
        {
            // Same as above: adding an empty entry records the property as passing.
            if (!Contains(propertyName)) // if there are no errors for this property already, we're done,
            {
                Add(new ViewModelPropertyErrors(propertyName));
                return;
            }

            this[propertyName].Clear();
        }

        /// <summary>
        /// Runs the validator only when status is unknown; the validator must create an entry, or
        /// the inner call throws.
        /// </summary>
        public ViewModelPropertyErrors GetErrors(string propertyName, ViewModelPropertyValidationDelegate validator)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            if (!Contains(propertyName)) // If no cached errors for property, do validation
                validator(propertyName); // NOTE: this should invoke the view model's ValidateProperty method, which fills in this collection of errors

            return GetErrors(propertyName); 
        }

        /// <summary>
        /// Throws rather than returning empty so an unvalidated property is never mistaken for a
        /// valid one.
        /// </summary>
        public ViewModelPropertyErrors GetErrors(string propertyName)
        {
            if (!Contains(propertyName))
                throw new InvalidOperationException(String.Format("Validation status for property {0} is unknown!", propertyName));

            return this[propertyName];
        }

        /// <summary>
        /// Returns null when the property has no errors.
        /// </summary>
        public string GetErrorsText(string propertyName, ViewModelPropertyValidationDelegate validator, string errorFormat = "{0}", string errorSeparator = "\n")
        {
            ViewModelPropertyErrors errors = GetErrors(propertyName, validator);

            return errors.GetText(errorFormat, errorSeparator);
        }

        public string GetErrorsText(string propertyName, string errorFormat = "{0}", string errorSeparator = "\n")
        {
            ViewModelPropertyErrors errors = GetErrors(propertyName);

            return errors.GetText(errorFormat, errorSeparator);
        }
    }
}
