/*
 * Edits one Order, held in the Model dependency property. OrdersList creates this control with a
 * fresh or copied order, and reads Model back when the hosting window saves.
 */
#region Usings

using System.Windows;
using System.Windows.Controls;

using Priveria.PhotoMill.Model.Orders;
using Priveria.PhotoMill.ViewModel;

#endregion

namespace Priveria.PhotoMill.Controls {
	/// <summary>
	/// Interaction logic for OrderEditor.xaml
	/// </summary>
	public partial class OrderEditor : UserControl {
		
		/// <summary>
		/// No model is created here; the caller sets Model, usually in an object initializer right
		/// after construction.
		/// </summary>
		public OrderEditor() {
			
			this.InitializeComponent();
		}

		#region Model

		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Order), typeof(OrderEditor), new PropertyMetadata(null, OnModelValueChanged));

		public Order Model {
			
			get { return (Order)GetValue(OrderEditor.ModelProperty); }
			set { SetValue(OrderEditor.ModelProperty, value); }
		}

		private static void OnModelValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
		}

		#endregion Model
	}
}
