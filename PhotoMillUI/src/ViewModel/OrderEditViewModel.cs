/*
 * Wraps an Order in the ViewModel<Order> base for editing. It adds no view-model properties of its
 * own, and treats every property as valid and committed.
 */
#region Usings


using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.Orders;
using Priveria.WPF.MVVM;

#endregion

namespace Priveria.PhotoMill.ViewModel {
	/// <summary>
	/// View model for order editor
	/// </summary>
	public class OrderEditViewModel : ViewModel<Order> {

		public OrderEditViewModel(Order model)
			: base(model) {
			
		}

		protected override void OnModelSet(Order model) {
			base.OnModelSet(model);
		}

		public override string[] ViewModelPropertyNames {
			get { return new string[] {
				
			}; }
		}
		
		/// <summary>
		/// Returns true for any property name, with propertyIsValid set to true.
		/// </summary>
		protected override bool DoTryValidatePropertyValue(string propertyName, out bool propertyIsValid) {
			propertyIsValid = true;
			return true;
		}

		protected override bool DoTryCommitPropertyValue(string propertyName) {
			return true;
		}
	}
}
