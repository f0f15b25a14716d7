/*
 * Lets the user add, edit and remove the orders of the current event held by an OrdersListModel.
 * Adding and editing both go through EditOrder, which opens an OrderEditor in a ContainerWindow
 * and picks a save handler by whether the order is new. On save, OnOrderSave checks the editor's
 * order, then either adds it or applies it onto the stored order found by its OrderNumberBase, and
 * then saves the event's whole order collection. Removing asks for confirmation, deletes by
 * OrderNumberBase and saves the same way.
 */
#region Usings

using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Priveria.PhotoMill.ViewModel;
using Priveria.PhotoMill.Model.Orders;
using Priveria.WPF.Controls;
using Priveria.WPF.Exceptions;
using Priveria.Extensions.System;

#endregion

namespace Priveria.PhotoMill.Controls {

	/// <summary>
	/// Interaction logic for OrdersList.xaml
	/// </summary>
	public partial class OrdersList : UserControl {

		#region Initialization

		public OrdersList() {
			
			this.InitializeComponent();
		}

		#endregion Initialization

		#region Model

		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(OrdersListModel), typeof(OrdersList), new PropertyMetadata(null, OnModelValueChanged));

		public OrdersListModel Model {
			
			get { return (OrdersListModel)this.GetValue(OrdersList.ModelProperty); }
			set { this.SetValue(OrdersList.ModelProperty, value); }
		}

		private static void OnModelValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
		}

		#endregion Model

		#region New Order

		private void btAdd_OnClick(object sender, RoutedEventArgs e) {
			
			// Without a current event there is no order collection to add to, so the click is
			// ignored.
			if (this.Model == null || this.Model.CurrentEvent == null) {
				return;
			}

			bool isNew = true;

			// Passing null makes EditOrder build a new Order from the model's ApplicationSettings.
			this.EditOrder(null, isNew);
		}

		private void OnNewOrderSave(ContainerWindow sender, ContainerWindowSaveEventArgs e) {
			
			this.OnOrderSave(sender, e, true);
		}

		private void OnExistingOrderSave(ContainerWindow sender, ContainerWindowSaveEventArgs e) {
			
			this.OnOrderSave(sender, e, false);
		}

		/// <summary>
		/// Reports its outcome through e; every failure path sets SaveResult to Failure with a
		/// message and returns before anything is written.
		/// </summary>
		private void OnOrderSave(ContainerWindow sender, ContainerWindowSaveEventArgs e, bool orderIsNew) {
			
			// The save is marked as handled before any check, so every return path below reports
			// its result through e.
			e.IsHandled = true;

			#region Validate Window State

			// The order comes from the window's own editor and not from SelectedOrder, because the
			// selection may have changed while the window was open.
			var orderEditor = sender.Viewer as OrderEditor;
			if (orderEditor == null) {
				e.SaveErrorMessage = "System Error. Could not find an active editor window in the event arguments";
				e.SaveResult = ContainerWindowSaveResult.Failure;
				return;
			}

			var order = orderEditor.Model;
			if (order == null) {
				e.SaveErrorMessage = "System Error. No Active Order Found in the Editor Window";
				e.SaveResult = ContainerWindowSaveResult.Failure;
				return;
			}

			if (!order.IsValid) {
				e.SaveErrorMessage = "Please correct the highlighted errors";
				e.SaveResult = ContainerWindowSaveResult.Failure;
				return;
			}

			#endregion

			try {
				
				if (orderIsNew) {
					
					// A new order was created only for this editor, so that same instance goes
					// straight into the collection.
					this.Model.CurrentEventOrders.Orders.Add(order);
				}
				else {
					
					Order existingOrder;
					// The editor holds a copy, so the stored order is looked up again by
					// OrderNumberBase; if it was removed meanwhile, the save fails with a message.
					if (!this.Model.TryGetOrder(order.OrderNumberBase, out existingOrder)) {
						
						e.SaveErrorMessage = string.Format("Could not find order #{0}. Has it been removed after opening the order details window?", order.Identifier);
						e.SaveResult = ContainerWindowSaveResult.Failure;
						return;
					}
					
					// The edited values are copied onto the stored instance, so references held by
					// the list stay valid.
					existingOrder.ApplyDetails(order, false, true, false, true, false);
				}
				
				// Saves the whole collection on every change; if Save throws, SaveResult is not
				// set to Success.
				this.Model.CurrentEventOrders.Save();
				
				e.SaveResult = ContainerWindowSaveResult.Success;
			}
			catch (Exception ex) {
				
				// Exceptions are shown to the user and reported to the window as a failed save.
				ExceptionHandler.DisplayException(ex, Application.Current.MainWindow, "There was an error applying your changes", true);
				e.SaveErrorMessage = "There was an error applying your changes";
				e.SaveResult = ContainerWindowSaveResult.Failure;
			}
		}
		#endregion New Order

		#region Edit Order

		private void btEdit_OnClick(object sender, RoutedEventArgs e) {
			
			var isNew = false;
			// This uses the current selection as is; EditOrder treats a null selection like a new
			// order.
			this.EditOrder(this.Model.SelectedOrder, isNew);
		}

		public void EditOrder(Order order, bool isNew) {
			
			// A null order gets a new Order; an existing one is edited through
			// Copy(CopyDepth.Full), and its changes reach the stored order only through the save
			// handler.
			Order orderToEdit = order == null
									? new Order(this.Model.ApplicationSettings, true)
									: order.Copy(CopyDepth.Full);

			// The window id is built from the order's Identifier, for example "ORDER_" followed by
			// that identifier.
			var windowId = "ORDER_" + orderToEdit.Identifier;
			// One branch is wrapped in an explicit delegate type because a conditional expression
			// needs a type, and two bare method groups have none.
			var saveHandler = isNew ? this.OnNewOrderSave : new ContainerWindowSaveEventHandler(this.OnExistingOrderSave);
			var editor = new OrderEditor { Model = orderToEdit };

			ContainerWindow.Show(windowId, "Edit Order", ContainerWindowEditMode.ReadWrite, 
				editor, 
				true, saveHandler, null, null, true, Application.Current.MainWindow);
		}
		#endregion Edit Order
		
		#region Orders List

		private void ctlOrders_DoubleClick(object sender, MouseButtonEventArgs e) {
			
			// Double-clicking without a selection only gives an audible cue.
			if (this.Model == null || this.Model.SelectedOrder == null) {
				SystemSounds.Beep.Play();
				return;
			}

			var isNew = false;
			EditOrder(this.Model.SelectedOrder, isNew);
		}
		#endregion Orders List

		#region Buttons

		private void btRemove_OnClick(object sender, RoutedEventArgs e) {
			
			if (this.Model == null) {
				SystemSounds.Beep.Play();
				return;
			}
			
			if (this.Model.SelectedOrder == null) {
				MessageBox.Show(Application.Current.MainWindow, "You must highlight an order before clicking \"Remove\".", "Whoops", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			
			// The dialog defaults to No, so pressing Enter does not remove the order.
			var result = MessageBox.Show(Application.Current.MainWindow, string.Format("Are you sure you want to remove the order {0}? This action cannot be undone!", this.Model.SelectedOrder.Identifier), "Confirm Order Removal", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result != MessageBoxResult.Yes) {
				return;
			}
			
			try {
				// Orders are keyed by OrderNumberBase, and the removal is written at once by
				// saving the whole collection.
				this.Model.CurrentEventOrders.Orders.Remove(this.Model.SelectedOrder.OrderNumberBase);
				this.Model.CurrentEventOrders.Save();
			}
			catch (Exception exception) {
				ExceptionHandler.DisplayException(exception, Application.Current.MainWindow, "There was an error while removing the selected order:");
			}
		}
		#endregion Buttons
	}
}
