/*
 * Holds the two abstract bases of the model. ModelObject raises change notifications and builds
 * validation messages: subclasses supply the property names to check, the per-property errors and
 * an optional object-level error, and these are turned into formatted text for IDataErrorInfo and
 * UserMessage callers. SerializableModelObject adds an ApplicationSettings reference, which must
 * come from the constructor or, during deserialisation, from StreamingContext.Context. It also has
 * helpers that keep a repository item reference and its Guid in step.
 */
namespace Priveria.PhotoMill.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ComponentModel;

    using Newtonsoft.Json;

    using Priveria.Extensions.System;
    using Priveria.PhotoMill.Communication;
    using System.Text;

    [DataContract]
    public abstract class ModelObject : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Its {0} receives the joined per-property lines. For example, errors "Name required" and
        /// "Date invalid" give "Please correct the following errors:\r\n* Name required\r\n* Date
        /// invalid\r\n".
        /// </summary>
        private const string C_ERROR_DESCRIPTION_TEMPLATE_OBJECT = "Please correct the following errors:\r\n{0}";
        private const string C_ERROR_DESCRIPTION_TEMPLATE_PROPERTY = "* {0}\r\n";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed between
        /// the check and the call cannot lead to invoking null.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used for properties whose value is stored elsewhere. It reads through getter, compares
        /// with the default equality comparer, and only on a difference calls setter and raises
        /// PropertyChanged. Unlike AssignPropertyValue it does not raise IsValid.
        /// </summary>
        protected bool SetWrappedField<T>(string propertyName, T value, Func<T> getter, Action<T> setter)
        {
            if (EqualityComparer<T>.Default.Equals(value, getter()))
            {
                return false;
            }

            setter(value);

            OnPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Returns true whenever the field changed, even when raiseChangeEvents suppresses the
        /// notifications.
        /// </summary>
        protected bool AssignPropertyValue<T>(string propertyName, T newValue, ref T field, bool raiseChangeEvents = true)
        {
            // The field is already equal to the desired value:
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            // Assign the field the new value, and inform any listeners of the change for each property:
            field = newValue;

            // IsValid is announced as well, because a new value can change the validation result.
            if(raiseChangeEvents)
            {
                OnPropertyChanged(propertyName);
                OnPropertyChanged("IsValid");
            }

            return true;
        }

        /// <summary>
        /// Walks DoGetValidationPropertyNames and formats each non-null error with
        /// propertyErrorTemplate. The collected lines are wrapped in the template from
        /// DoGetValidationObjectGenericErrorTemplate. Returns null when no listed property has an
        /// error.
        /// </summary>
        public string GetErrorsDescription(string objectErrorTemplate = C_ERROR_DESCRIPTION_TEMPLATE_OBJECT, string propertyErrorTemplate = C_ERROR_DESCRIPTION_TEMPLATE_PROPERTY)
        {
            string result = null;

            // With a null or empty property template no builder is created. The loop then stops at
            // the first error, and the result is the heading with an empty {0}.
            var sb = !string.IsNullOrEmpty(propertyErrorTemplate) ? new StringBuilder() : null;

            bool hasErrors = false;
            foreach (string propertyName in DoGetValidationPropertyNames())
            {
                var userMessage = DoGetValidationPropertyError(propertyName);
                if (userMessage != null)
                {
                    hasErrors = true;
                    if(sb == null)
                    {
                        break;
                    }
                    sb.AppendFormat(propertyErrorTemplate, userMessage.Text);
                }
            }

            if (hasErrors)
            {
                // The object template comes from the overridable
                // DoGetValidationObjectGenericErrorTemplate.
                result = string.Format(DoGetValidationObjectGenericErrorTemplate(), sb != null ? sb.ToString() : "");
            }
            return result;
        }

        /// <summary>
        /// A null return means no error. A non-null object error takes precedence over property
        /// errors in GetValidationObjectError and IDataErrorInfo.Error.
        /// </summary>
        protected abstract UserMessage DoGetValidationObjectError();
        protected abstract UserMessage DoGetValidationPropertyError(string propertyName);
        protected abstract string[] DoGetValidationPropertyNames();

        /// <summary>
        /// True only when there is neither an object-level error nor an error on any property
        /// returned by DoGetValidationPropertyNames.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return string.IsNullOrEmpty(((IDataErrorInfo)this).Error);
            }
        }

        protected virtual string DoGetValidationObjectGenericErrorTemplate()
        {
            return C_ERROR_DESCRIPTION_TEMPLATE_OBJECT;
        }

        protected virtual string DoGetObjectValidationPropertyErrorTemplate()
        {
            return C_ERROR_DESCRIPTION_TEMPLATE_PROPERTY;
        }

        /// <summary>
        /// Checks the current object for any generic error not specific to any property. 
        /// If it has an error, the appropriate UserMessage will be returned.
        /// </summary>
        public UserMessage GetValidationObjectError()
        {
            var error = DoGetValidationObjectError();

            if(error != null)
            {
                return error;
            }

            // Passing null as the property template makes GetErrorsDescription stop at the first
            // property error. The message is then the generic heading alone, without the
            // individual lines.
            var errorDescription = GetErrorsDescription(DoGetObjectValidationPropertyErrorTemplate(), null);

            if (!string.IsNullOrEmpty(errorDescription))
            {
                return new UserMessage(UserMessageType.ValidationError, errorDescription);
            }

            return null;
        }

        /// <summary>
        /// Checks the value in propertyName against rules for that property. If there's a violation, 
        /// the appropriate UserMessage will be returned. Otherwise, it will return null.
        /// </summary>
        public UserMessage GetValidationPropertyError(string propertyName)
        {
            return DoGetValidationPropertyError(propertyName);
        }

        string IDataErrorInfo.Error
        {
            get 
            {
                var objectError = DoGetValidationObjectError();
                
                if(objectError != null)
                {
                    return objectError.Text;
                }

                // GetErrorsDescription takes its object template from
                // DoGetValidationObjectGenericErrorTemplate, so the result is the heading followed
                // by the bullet lines.
                return GetErrorsDescription(DoGetObjectValidationPropertyErrorTemplate(), DoGetObjectValidationPropertyErrorTemplate());
            }
        }

        /// <summary>
        /// Gives the per-property error text for IDataErrorInfo consumers; null means the property
        /// has no error.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                var error = DoGetValidationPropertyError(columnName);
                return error != null ? error.Text : null;
            }
        }
    }

    [DataContract]
    public abstract class SerializableModelObject : ModelObject
    {
        private ApplicationSettings _applicationSettings;
        /// <summary>
        /// True between the OnDeserializing and OnDeserialized callbacks, so derived classes can
        /// tell when setters are being driven by the serializer.
        /// </summary>
        private bool _isDeserializing;

        /// <summary>
        /// Leaves ApplicationSettings unset until HandleDeserializing takes it from the streaming
        /// context.
        /// </summary>
        [JsonConstructor]
        protected SerializableModelObject()
        {
        }

        protected SerializableModelObject(ApplicationSettings applicationSettings)
        {
            ApplicationSettings = applicationSettings;
        }

        protected bool IsDeserializing
        {
            get { return _isDeserializing; }
            private set { _isDeserializing = value; }
        }

        [OnDeserializing]
        private void HandleDeserializing(StreamingContext context)
        {
            // The caller must put the ApplicationSettings in StreamingContext.Context before
            // deserialising, as the repository's DoLoadItem does.
            ApplicationSettings applicationSettings = Converters.CastTo<ApplicationSettings>(context.Context, GetType().Name + " requires ApplicationSettings to be added to the StreamingContext's Context property before deserialising. Context should contain {0} type, but contained {1}!", true);

            // The settings are applied before the derived OnDeserializing hook runs, so overrides
            // can already use them.
            IsDeserializing = true;
            ApplicationSettings = applicationSettings;
            OnDeserializing(context);
        }

        protected virtual void OnDeserializing(StreamingContext context)
        {
            
        }

        [OnDeserialized]
        protected void HandleDeserialized(StreamingContext context)
        {
            // Cleared before the derived hook, so OnDeserialized overrides see IsDeserializing as
            // false.
            IsDeserializing = false;
            OnDeserialized(context);
        }

        protected virtual void OnDeserialized(StreamingContext context)
        {
            
        }

        /// <summary>
        /// Note: this property must be private in all drived classes. This enforces it's readonly and can only be set in the constructor.
        /// </summary>
        [JsonIgnore]
        public ApplicationSettings ApplicationSettings
        {
            get
            {
                return _applicationSettings;
            } 
            // Null throws and the same instance is ignored. Otherwise OnApplicationSettingsChanged
            // receives the previous value, which is null on the first assignment.
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ApplicationSettings");
                }

                if (value == _applicationSettings)
                {
                    return;
                }

                var previousApplicationSettings = _applicationSettings;
                _applicationSettings = value;

                OnApplicationSettingsChanged(previousApplicationSettings, _applicationSettings);
            }
        }

        protected virtual void OnApplicationSettingsChanged(ApplicationSettings previousApplicationSettings, ApplicationSettings applicationSettings)
        {
        }

        /// <summary>
        /// Resolves the reference lazily when only the Guid is known, such as after deserialising
        /// just the id, and caches the result in referenceField. An empty Guid returns null without
        /// a lookup. A failed lookup leaves the field null, so the next call tries again.
        /// </summary>
        protected TItem DoGetPersistentObjectByNameReference<TItem, TRepository>(ref TItem referenceField, ref Guid idField, TRepository repository)
            where TItem : PersistentModelObject<TItem>
            where TRepository : PersistentModelObjectByNameRepository<TItem, TRepository>
        {
            if(referenceField == null && idField != Guid.Empty)
            {
                repository.TryGetValue(idField, out referenceField);
            }

            return referenceField;
        }

        /// <summary>
        /// Null clears both fields. A non-null value must match an id that is already set: with
        /// idField A and value.Id B it throws, filling collisionErrorTemplate with value.Name.
        /// Returns true only when the reference or the id changed.
        /// </summary>
        protected bool DoSetPersistentObjectByNameReference<TItem, TRepository>(TItem value, 
            ref TItem referenceField, ref Guid idField, TRepository repository, string collisionErrorTemplate = "Item {0} has a different ID to the original object.")
            where TItem : PersistentModelObject<TItem>
            where TRepository : PersistentModelObjectByNameRepository<TItem, TRepository>
        {
            // Set the internal reference and id fields
            Guid valueId;
            if(value == null)
            {
                valueId = Guid.Empty;
            }
            else if(idField != Guid.Empty && idField != value.Id)
            {
                throw new ArgumentException(String.Format(collisionErrorTemplate, value.Name));
            }
            else
            {
                valueId = value.Id;
            }

            // Returning false here lets callers skip change notifications when nothing changed.
            if (referenceField == value && idField == valueId)
            {
                return false;
            }
            referenceField = value;
            idField = valueId;
            return true;
        }
    }
}
