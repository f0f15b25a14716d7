/*
 * Keeps orders in insertion order and also looks them up by OrderNumberBase, raising
 * CollectionChanged after each insert, replace, remove or clear. As with any KeyedCollection,
 * adding a second order with the same key throws. An order whose number base is null is stored but
 * cannot be found by key. Changing an order's number base after it has been added does not update
 * the lookup.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Priveria.PhotoMill.Model.Orders
{
     /// <summary>
     /// A collection that is index by the Order.OrderNumberBase for faster retrieval
     /// </summary>
     public class OrderCollection : KeyedCollection<string, Order>, INotifyCollectionChanged
     {
          protected override string GetKeyForItem(Order item)
          {
               // The key is read when an order is added, so an order built without a generated
               // number has a null key.
               return item.OrderNumberBase;
          }

          protected override void SetItem(int index, Order item)
          {
               base.SetItem(index, item);
               this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, index));
          }

          protected override void InsertItem(int index, Order item)
          {
               base.InsertItem(index, item);
               this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
          }

          protected override void RemoveItem(int index)
          {
               Order item = null;
               // An out-of-range index leaves item null. base.RemoveItem then throws before any
               // event is raised.
               if (this.Items.Count > index && index >= 0)
                    item = this.Items[index];
               base.RemoveItem(index);
               this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
          }

          protected override void ClearItems()
          {
               base.ClearItems();
               // Reset carries no items, so listeners have to re-read the whole collection.
               this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
          }

          #region INotifyCollectionChanged Members

          /// <summary>
          /// Starting with an empty handler means the event is never null, so OnCollectionChanged
          /// can invoke it with no null check.
          /// </summary>
          public event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };

          /// <summary>
          /// Raises the CollectionChanged event
          /// </summary>
          /// <param name="e">The details of the change</param>
          protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
          {
               this.CollectionChanged(this, e);
          }

          #endregion
     }
}
