/*
 * Holds a list of checkable wrappers and keeps a parallel list of the unwrapped values whose
 * wrappers are checked. OnCollectionChanged handles list changes: it sets or clears each wrapper's
 * Parent and updates CheckedValues. The internal OnItemChecked and OnItemUnchecked hooks add or
 * remove a single value.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Priveria.WPF.MVVM
{
    public class CheckableObservableCollection<T> : ObservableCollection<CheckableItemWrapper<T>>
    {
        /// <summary>
        /// Readonly and exposed as is, so bindings to CheckedValues keep the same instance while it
        /// is cleared and refilled.
        /// </summary>
        private readonly ObservableCollection<T> _checkedValues;

        public CheckableObservableCollection()
            : base()
        {
            _checkedValues = new ObservableCollection<T>();
        }

        public void Add(T item)
        {
            Add(new CheckableItemWrapper<T> { Value = item });
        }

        public void Add(T item, string label)
        {
            Add(new CheckableItemWrapper<T> { Value = item, Label = label });
        }

        public void Add(T item, string label, bool isChecked)
        {
            Add(new CheckableItemWrapper<T> { Value = item, Label = label, IsChecked = isChecked });
        }

        /// <summary>
        /// Returns a non-wrapper collection of checked values
        /// </summary>
        public ObservableCollection<T> CheckedValues
        {
            get { return _checkedValues; }
        }

        internal void OnItemChecked(CheckableItemWrapper<T> item)
        {
            CheckedValues.Add(item.Value);
        }

        /// <summary>
        /// Removes only the first equal value, so when several checked wrappers share a value, one
        /// entry is kept for each checked wrapper that remains.
        /// </summary>
        internal void OnItemUnchecked(CheckableItemWrapper<T> item)
        {
            CheckedValues.Remove(item.Value);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base call raises CollectionChanged before CheckedValues is updated, so handlers
            // of that event still see the old checked values.
            base.OnCollectionChanged(e);

            switch (e.Action)
            {
                // Replace and Reset carry no reliable per-item delta here, so CheckedValues is
                // rebuilt from the whole list. A replaced wrapper is detached and its replacement
                // attached, as on Remove and Add.
                case NotifyCollectionChangedAction.Replace:
                    foreach (CheckableItemWrapper<T> itemWrapper in e.OldItems)
                        itemWrapper.Parent = null;
                    foreach (CheckableItemWrapper<T> itemWrapper in e.NewItems)
                        itemWrapper.Parent = this;
                    RefreshCheckedValues();
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RefreshCheckedValues();
                    break;
                case NotifyCollectionChangedAction.Add:
                    // An item that is already checked when added is counted at once; e.g. adding
                    // wrappers for A, B and C with only B checked appends B to CheckedValues.
                    foreach (CheckableItemWrapper<T> itemWrapper in e.NewItems)
                    {
                        if (itemWrapper.IsChecked) OnItemChecked(itemWrapper);
                        itemWrapper.Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Each removed wrapper's value is dropped from CheckedValues before its Parent
                    // is cleared.
                    foreach (CheckableItemWrapper<T> itemWrapper in e.OldItems)
                    {
                        if (itemWrapper.IsChecked) OnItemUnchecked(itemWrapper);
                        itemWrapper.Parent = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuild keeps list order; Parent is set or cleared by the caller.
        /// </summary>
        private void RefreshCheckedValues()
        {
            CheckedValues.Clear();
            foreach (CheckableItemWrapper<T> itemWrapper in this)
            {
                if (itemWrapper.IsChecked) CheckedValues.Add(itemWrapper.Value);
            }
        }
    }
}
