/*
 * Holds the state behind the orders list: the current Event, the orders derived from it and the
 * selected order. ApplicationSettings and CurrentEventOrders are read through CurrentEvent and are
 * null while there is no event. Setting CurrentEvent raises change notices for both properties,
 * and setting SelectedOrder also raises IsSelectedOrderEditable. TryGetOrder finds a stored order
 * by its OrderNumberBase key.
 */
#region Usings

using System;

using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.Orders;
using Priveria.PhotoMill.Model.ImageCollections;

#endregion

namespace Priveria.PhotoMill.ViewModel {
	
	public class OrdersListModel : ModelObject {
		
		private ApplicationSettings _applicationSettings;
		private Event _currentEvent;
		private Order _selectedOrder;

		public OrdersListModel(Event currentEvent) {
			
			this.CurrentEvent = currentEvent;
		}
		
		/// <summary>
		/// Used when creating new orders; it is null until an event is set.
		/// </summary>
		public ApplicationSettings ApplicationSettings {
			
			get {
				
				if (this.CurrentEvent == null) {
					return null;
				}
				
				return this.CurrentEvent.ApplicationSettings;
			}
		}
		
		public Event CurrentEvent {
			
			get {
				return _currentEvent;
			}
			
			set {
				
				// Reference equality is used, so assigning the same Event again raises no notices.
				if (ReferenceEquals(_currentEvent, value)) {
					return;
				}
				
				_currentEvent = value;
				this.OnPropertyChanged("CurrentEvent");
				// CurrentEventOrders is derived from CurrentEvent, so its change notice is raised
				// here as well.
				this.OnPropertyChanged("CurrentEventOrders");
			}
		}

		public EventOrderCollection CurrentEventOrders {
			
			get {
				
				if (this.CurrentEvent == null) {
					return null;
				}
				
				return this.CurrentEvent.Orders;
			}
		}
		
		/// <summary>
		/// Requires CurrentEvent to be set, because this method reads CurrentEvent.Orders with no
		/// null check. A missing key returns false and a null order.
		/// </summary>
		public bool TryGetOrder(string orderNumberBase, out Order order) {
			
			if (!this.CurrentEvent.Orders.Orders.Contains(orderNumberBase)) {
				order = null;
				return false;
			}
			
			order = this.CurrentEvent.Orders.Orders[orderNumberBase];
			return true;
		}
		
		public Order SelectedOrder {
			
			get {
				return _selectedOrder;
			}
			
			set {
				
				if (ReferenceEquals(_selectedOrder, value)) {
					return;
				}
				
				_selectedOrder = value;
				this.OnPropertyChanged("SelectedOrder");
				// IsSelectedOrderEditable depends only on SelectedOrder, so it is notified
				// together with it.
				this.OnPropertyChanged("IsSelectedOrderEditable");
			}
		}
		
		public bool IsSelectedOrderEditable {
			
			get {
				// True whenever any order is selected; no other state is checked.
				return this.SelectedOrder != null;
			}
		}
		
		/// <summary>
		/// No property is validated, so both error methods below always return null.
		/// </summary>
		protected override string[] DoGetValidationPropertyNames() {
			
			return new string[] {
				
			};
		}
		
		protected override UserMessage DoGetValidationObjectError() {
			return null;
		}
		
		protected override UserMessage DoGetValidationPropertyError(string propertyName) {
			return null;
		}
	}
}
