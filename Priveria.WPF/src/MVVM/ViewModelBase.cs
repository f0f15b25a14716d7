using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Priveria.WPF.MVVM
{
    /// <summary>
    /// Base for view-models that hold an edited display value separately from the committed model
    /// value, and commit only after it validates.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo
    {
        private CultureInfo _culture;
        /// <summary>
        /// Null means not computed yet; IsValid fills it lazily on first read.
        /// </summary>
        private bool? _isValid;
        private ViewModelErrorCollection _validationErrors;

        protected ViewModelBase(CultureInfo culture = null)
        {
            Culture = culture ?? CultureInfo.CurrentCulture;
        }

        public abstract string[] ViewModelPropertyNames { get; }

        /// <summary>
        ///     Raised when the ViewModel is either validated or invalidated
        /// </summary>
        public event EventHandler IsValidChanged;

        protected void OnIsValidChanged(EventArgs e)
        {
            EventHandler handler = IsValidChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        ///     Gets or sets the culture to use when displaying any localization values
        /// </summary>
        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                if (_culture == value)
                    return;

                _culture = value;

                OnPropertyChanged("Culture");
            }
        }

        /// <summary>
        ///     Retreives the value which determines if this ViewModel is valid or not.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!_isValid.HasValue)
                    RefreshIsValid();

                return _isValid.Value;
            }
            set
            {
                // The first assignment always notifies, even when the value is false, because the
                // cached value was null.
                if (_isValid == value && _isValid != null)
                    return;

                _isValid = value;

                OnPropertyChanged("IsValid");
                OnIsValidChanged(new EventArgs());
            }
        }

        /// <summary>
        ///     Returns the current collection of validation errors. This calculation may take some time so it should
        ///     not be called unnecessarily.
        /// </summary>
        public ViewModelErrorCollection ValidationErrors
        {
            // Created lazily so derived constructors can use it before any validation runs.
            get { return _validationErrors ?? (_validationErrors = new ViewModelErrorCollection()); }
        }

        /// <summary>
        /// Returns false when the name is not handled; the out value then means nothing.
        /// </summary>
        protected abstract bool DoTryValidatePropertyValue(string propertyName, out bool propertyIsValid);

        protected abstract bool DoTryCommitPropertyValue(string propertyName);

        /// <summary>
        ///     Forces a refresh of all the bindings on this ViewModel
        /// </summary>
        public void RefreshBindings()
        {
            foreach (string propertyName in ViewModelPropertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        ///     Forces the IsValid value to be refreshed
        /// </summary>
        protected void RefreshIsValid()
        {
            // Going through the setter means a change raises both PropertyChanged and
            // IsValidChanged.
            IsValid = DoGetIsValid();
        }

        /// <summary>
        ///     Returns true if each of the properties that exist on this ViewModel is Valid. This calculation may take some time so it should
        ///     not be called unnecessarily.
        /// </summary>
        protected virtual bool DoGetIsValid()
        {
            string[] properties = ViewModelPropertyNames;

            // A null name list counts as valid.
            if (properties == null)
                return true;

            foreach (string propertyName in properties)
            {
                // Stops at the first invalid property, so later properties are not validated by
                // this pass.
                if (!DoGetIsPropertyValid(propertyName))
                    return false;
            }

            return true;
        }

        /// <summary>
        ///     Returns the Is Valid state of a single named property on the ViewModel If the Property requires validation, this will first
        ///     call ValidatePropertyValue to retests the underlying value
        /// </summary>
        /// <param name="propertyName">The name of the property to validate</param>
        public bool IsPropertyValid(string propertyName)
        {
            // Empty names are rejected here as well as null, though both throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            return DoGetIsPropertyValid(propertyName);
        }

        /// <summary>
        ///     Applies the underlying display value to the committed value of the named ViewModel property
        /// </summary>
        /// <param name="propertyName">The name of the property to commit</param>
        public void CommitPropertyValue(string propertyName)
        {
            if (!DoTryCommitPropertyValue(propertyName))
                throw new ArgumentOutOfRangeException(propertyName,
                    string.Format("Property {0} is not recognised in ViewModel", propertyName));
        }

        /// <summary>
        ///     Returns the Is Valid state of a single named property on the ViewModel This method checks current ValidationErrors
        ///     collection for the relevant property, and assumes that all calls to
        ///     ValidatePropertyValue (either directly or via bindings) are already made
        /// </summary>
        /// <param name="propertyName">The name of the property to validate</param>
        protected virtual bool DoGetIsPropertyValid(string propertyName)
        {
            // The collection calls ValidatePropertyValue back for any property that is flagged as
            // needing validation before counting its errors.
            return ValidationErrors.GetErrors(propertyName, ValidatePropertyValue).Count == 0;
        }

        /// <summary>
        ///     Validates the underlying display value of the named ViewModel property
        /// </summary>
        /// <param name="propertyName">The name of the property to validate</param>
        /// <returns>True if the property value is valid; false otherwise</returns>
        public bool ValidatePropertyValue(string propertyName)
        {
            // Old errors are cleared first so a derived validator only needs to add the current
            // ones.
            ValidationErrors.RemoveAllErrors(propertyName);

            bool isValid;
            if (!DoTryValidatePropertyValue(propertyName, out isValid))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName), string.Format("Property {0} is not recognised in ViewModel", propertyName));
            }

            return isValid;
        }

        /// <summary>
        ///     Returns the display version of the property if assigned, else returns the underlying committed value
        /// </summary>
        /// <param name="displayValue">The display value to be returned</param>
        /// <param name="committedValue">The committed value to be returned</param>
        /// <returns>The appropriate string to display</returns>
        protected string GetPropertyDisplayValue(string displayValue, string committedValue)
        {
            return displayValue ?? committedValue;
        }

        /// <summary>
        ///     Flags a string property as requiring validation against the underlying model if it does not currently hold the same
        ///     value in its display constant. Does not invoke any notify events or validate the data
        /// </summary>
        /// <param name="propertyName">The name of the property flagging for validation</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <param name="committedValue">The underlying committed value</param>
        /// <returns>True if the property value was different to the previously committed or display values</returns>
        protected bool TryFlagPropertyValue(string propertyName, string newValue, ref string displayValue,
            string committedValue)
        {
            // Compares against what the user currently sees, either a pending display value or the
            // committed value, using the current culture.
            if (string.Equals(GetPropertyDisplayValue(displayValue, committedValue), newValue, StringComparison.CurrentCulture))
                return false;

            // The display value is stored even when invalid, so the UI keeps showing what was
            // typed.
            displayValue = newValue;
            FlagPropertyValue(propertyName);

            return true;
        }

        /// <summary>
        ///     Assigns a string property if it does not currently hold the same value in its display constant.
        /// </summary>
        /// <param name="propertyName">The name of the property assigning</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <param name="committedValue">The underlying committed value</param>
        /// <returns>True if the property value is updated; false otherwise</returns>
        protected bool AssignPropertyValue(string propertyName, string newValue, ref string displayValue,
            string committedValue)
        {
            if (!TryFlagPropertyValue(propertyName, newValue, ref displayValue, committedValue))
                return false;

            bool isValid = ValidatePropertyValue(propertyName);

            // If this entry is now valid, then we will commit it immediately
            if (isValid)
            {
                CommitPropertyValue(propertyName);
                // Null means no pending edit, so later reads fall back to the committed value.
                displayValue = null;
            }


            // Notify after the commit so bindings read either the committed value or the pending
            // invalid text.
            OnPropertyChanged(propertyName);

            RefreshIsValid();

            return true;
        }

        /// <summary>
        ///     Returns the display version of the property if assigned, else returns the underlying committed value
        /// </summary>
        /// <param name="displayValue">The display value to be returned</param>
        /// <param name="committedValue">The committed value to be returned</param>
        /// <param name="emptyValue">The value to be treated as a default empty value</param>
        /// <returns>The appropriate string to display</returns>
        protected T GetPropertyDisplayValue<T>(T displayValue, T committedValue, T emptyValue)
        {
            // A display value equal to emptyValue means no pending edit. Example: with emptyValue
            // 0, a display value of 0 shows the committed value.
            if (!EqualityComparer<T>.Default.Equals(displayValue, emptyValue))
                return displayValue;

            return committedValue;
        }

        /// <summary>
        ///     Assigns a value which determines if a value has changed. If it has, then it will notify the UI and trigger
        ///     validation
        /// </summary>
        /// <typeparam name="T">The type of the model bound property</typeparam>
        /// <param name="propertyName">The name of the property assigning</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <param name="committedValue">The underlying committed value</param>
        /// <param name="emptyValue">The value to treat as a null value</param>
        /// <returns>True if the property value is updated; false otherwise</returns>
        protected bool AssignPropertyValue<T>(string propertyName, T newValue, ref T displayValue, T committedValue,
            T emptyValue)
        {
            if (!TryFlagPropertyValue(propertyName, newValue, ref displayValue, committedValue, emptyValue))
                return false;

            bool isValid = ValidatePropertyValue(propertyName);

            // If this entry is now valid, then we will commit it immediately
            if (isValid)
            {
                CommitPropertyValue(propertyName);
                // After a commit the pending slot is reset to the empty marker so the committed
                // value shows through.
                displayValue = emptyValue;
            }

            OnPropertyChanged(propertyName);

            RefreshIsValid();

            return true;
        }

        /// <summary>
        ///     Flags a value based property as requiring validation against the underlying model if it does not currently hold the
        ///     same value in its display constant
        /// </summary>
        /// <typeparam name="T">The type of the model bound property</typeparam>
        /// <param name="propertyName">The name of the property flagging for validation</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <param name="committedValue">The underlying committed value</param>
        /// <param name="emptyValue">The value to treat as a null value</param>
        /// <returns>True if the property value has been flagged; false otherwise</returns>
        protected bool TryFlagPropertyValue<T>(string propertyName, T newValue, ref T displayValue, T committedValue,
            T emptyValue)
        {
            if (EqualityComparer<T>.Default.Equals(GetPropertyDisplayValue(displayValue, committedValue, emptyValue),
                newValue))
                return false;

            displayValue = newValue;
            FlagPropertyValue(propertyName);
            return true;
        }

        /// <summary>
        ///     Assigns a value which determines if a value has changed. If it has, then it will notify the UI and trigger
        ///     validation
        /// </summary>
        /// <typeparam name="T">The type of the model bound property</typeparam>
        /// <param name="propertyName">The name of the property assigning</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <returns>True if the property has been updated; false otherwise</returns>
        protected bool AssignPropertyValue<T>(string propertyName, T newValue, ref T displayValue)
        {
            // In this overload the display field is the only storage; nothing is committed.
            if (!TryFlagPropertyValue(propertyName, newValue, ref displayValue))
                return false;

            bool isValid = ValidatePropertyValue(propertyName);
            OnPropertyChanged(propertyName);

            // Re-runs the whole-model check only when the cached state could change: unknown,
            // already invalid, or this property just failed.
            if (!_isValid.HasValue || _isValid.Value == false || isValid == false)
                RefreshIsValid();

            return true;
        }

        /// <summary>
        ///     Flags a value based property as requiring validation against the underlying model if it does not currently hold the
        ///     same value in its display constant
        /// </summary>
        /// <typeparam name="T">The type of the model bound property</typeparam>
        /// <param name="propertyName">The name of the property flagging for validation</param>
        /// <param name="newValue">The new value to be assigned to the underlying Display Constant</param>
        /// <param name="displayValue">The underlying display constant</param>
        /// <returns>True if the property value has been flagged; false otherwise</returns>
        protected bool TryFlagPropertyValue<T>(string propertyName, T newValue, ref T displayValue)
        {
            if (EqualityComparer<T>.Default.Equals(displayValue, newValue))
                return false;

            displayValue = newValue;
            FlagPropertyValue(propertyName);
            return true;
        }

        /// <summary>
        /// Marks the property as stale without running validation; validation runs later, when
        /// errors or IsValid are read.
        /// </summary>
        protected void FlagPropertyValue(string propertyName, bool refreshIsValid = false, bool refreshBindings = false)
        {
            ValidationErrors.FlagPropertyRequiresValidation(propertyName);

            if (refreshIsValid)
                RefreshIsValid();

            if (refreshBindings)
                OnPropertyChanged(propertyName);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Raised when a property value has changed
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        ///     Returns the error messages relating to the errors that exist on the named property
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                // Reference this, which will ensure validation in the case that isValid is required too
                bool isvalid = IsValid;
                // Stale properties are validated on demand while the error text is gathered.
                return ValidationErrors.GetErrorsText(columnName, ValidatePropertyValue);
            }
        }

        /// <summary>
        ///     Returns the error message to indicate that one ore more of the properties on this ViewModel is invalid
        /// </summary>
        public virtual string Error
        {
            get
            {
                return IsValid
                    ? null
                    : "There are problems with one or more of the fields. Please check your selections and try again.";
            }
        }

        #endregion
    }
}
