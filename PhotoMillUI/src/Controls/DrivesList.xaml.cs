/*
 * Shows the ready drives of the machine in a WPF user control. The control creates its own
 * DrivesListViewModel before InitializeComponent, so the model is already set when the XAML
 * content is built. The refresh button asks that model to read the drive list again.
 */
#region Usings

using System.Windows;
using System.Windows.Controls;

using Priveria.PhotoMill.ViewModel;

#endregion

namespace Priveria.PhotoMill.Controls {
	public partial class DrivesList : UserControl {
		
		public DrivesList() {
			this.Model = new DrivesListViewModel();
			
			this.InitializeComponent();
		}

		#region Model
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(DrivesListViewModel), typeof(DrivesList), new PropertyMetadata(null, OnModelValueChanged));

		public DrivesListViewModel Model {
			
			get { return (DrivesListViewModel)this.GetValue(DrivesList.ModelProperty); }
			set { this.SetValue(DrivesList.ModelProperty, value); }
		}

		private static void OnModelValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
		}
		#endregion Model

		#region Buttons

		private void btRefresh_OnClick(object sender, RoutedEventArgs e) {
			
			// RefreshDrives refills the collection already held by the model, so the bound list
			// keeps the same collection instance.
			this.Model.RefreshDrives();
		}
		#endregion Buttons
	}
}
