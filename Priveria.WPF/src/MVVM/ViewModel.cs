using System;
using System.ComponentModel;
using System.Globalization;

namespace Priveria.WPF.MVVM
{
    public abstract class ViewModel<TModel> : ViewModelBase, IModelSource<TModel> where TModel : class
    {
        private TModel _model;

        /// <summary>
        /// Passing null to base falls back to the current culture; the assignment below sets it
        /// again to the same value.
        /// </summary>
        protected ViewModel(TModel model)
            : base(null)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            // Setting through the property subscribes to model change events and calls OnModelSet.
            ModelNative = model;
            Culture = CultureInfo.CurrentCulture;
        }

        #region IModelSource<TModel> Members

        /// <summary>
        ///     Raised when a model raises a NotifyPropertyChanged event the propagates into this ViewModel
        /// </summary>
        public event PropertyChangedEventHandler ModelPropertyChanged;

        /// <summary>
        ///     Returns link to the underlying model
        /// </summary>
        public object Model
        {
            get { return _model; }
        }

        public TModel ModelNative
        {
            get { return _model; }
            private set
            {
                _model = value;

                var notify = _model as INotifyPropertyChanged;

                // The view-model subscribes to the model's events but never unsubscribes, so the
                // model keeps it alive for as long as the model lives.
                if (notify != null)
                    notify.PropertyChanged += OnModelPropertyChanged;

                // This runs during the base constructor, before derived constructor bodies, so
                // overrides must not rely on derived fields.
                OnModelSet(_model);
            }
        }

        #endregion

        /// <summary>
        ///     Traps the underlying model Property Changed events
        /// </summary>
        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pass on to overridable 
            OnModelPropertyChanged(e);

            // Raise ModelPropertyChanged event
            PropertyChangedEventHandler handler = ModelPropertyChanged;

            if (handler != null) handler(this, e);
        }

        /// <summary>
        ///     Traps the underlying model Property Changed events. Override to provide specific logic based on specified
        ///     properties
        /// </summary>
        protected virtual void OnModelPropertyChanged(PropertyChangedEventArgs propertyChangedEventArgs)
        {
        }

        /// <summary>
        ///     Invoked when a new model is set on an existing ViewModel
        /// </summary>
        /// <param name="model">The new model</param>
        protected virtual void OnModelSet(TModel model)
        {
        }
    }
}
