/*
 * Pairs a value with a label and a tick for lists of choices. Only a real change of IsChecked
 * reaches the Parent collection, through OnItemChecked or OnItemUnchecked, and it does so before
 * PropertyChanged is raised.
 */
using System.ComponentModel;

namespace Priveria.WPF.MVVM
{
    /// <summary>
    /// Wraps a value with a label and a tick; ticking or unticking tells the parent collection.
    /// </summary>
    public class CheckableItemWrapper<T> : INotifyPropertyChanged
    {
        private T _value;
        private string _label;
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                // Value and Label raise PropertyChanged on every set, even when the new value
                // equals the old one.
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Keeps a repeated set from telling the parent twice.
                if (_isChecked == value)
                    return;

                _isChecked = value;
                if (Parent != null)
                {
                    if (_isChecked)
                        Parent.OnItemChecked(this);
                    else
                        Parent.OnItemUnchecked(this);
                }
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// When Parent is left null, ticking changes only this item.
        /// </summary>
        public CheckableObservableCollection<T> Parent { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a handler removed between the check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
