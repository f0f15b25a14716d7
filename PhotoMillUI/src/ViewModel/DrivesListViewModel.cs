/*
 * Lists the drives that report ready, for a view to bind to and pick one from. The constructor
 * loads the list, and RefreshDrives reloads it on request. The first load assigns the Drives
 * property. Later loads clear and refill that same collection, so views keep their binding and get
 * collection-change notices. The model declares no validated properties and reports no errors.
 */
#region Usings

using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model;

#endregion

namespace Priveria.PhotoMill.ViewModel {
	/// <summary>
	/// View Model for lists of externally attached drives 
	/// </summary>
	public sealed class DrivesListViewModel : ModelObject {
		
		public DrivesListViewModel() {
			
			this.RefreshDrives();
		}
		
		public void RefreshDrives() {
			
			// Only drives that are ready can take an archive; an empty card reader or disc drive is left out.
			var drives = DriveInfo.GetDrives().Where(drive => drive.IsReady);
			
			// The first call, from the constructor, creates the collection and assigns it through
			// the property, which raises the change notice. Later calls reuse that collection.
			if (_drives == null) {
				
				this.Drives = new ObservableCollection<DriveInfo>(drives);
				return;
			}
			
			this.Drives.Clear();
			foreach (var driveInfo in drives) {
				
				this.Drives.Add(driveInfo);
			}
		}
		
		#region Drives

		private ObservableCollection<DriveInfo> _drives;
		public ObservableCollection<DriveInfo> Drives {
			
			get {
				return _drives;
			}
			
			set {
				this.AssignPropertyValue("Drives", value, ref _drives);
			}
		}
		#endregion Drives

		#region SelectedDrive

		private DriveInfo _selectedDrive;
		public DriveInfo SelectedDrive {
			
			get {
				return _selectedDrive;
			}
			
			set {
				this.AssignPropertyValue("SelectedDrive", value, ref _selectedDrive);
			}
		}
		#endregion SelectedDrive

		/// <summary>
		/// No property is validated, so the two error methods below always return null.
		/// </summary>
		protected override string[] DoGetValidationPropertyNames() {
			return new string[] {};
		}
		
		protected override UserMessage DoGetValidationObjectError() {
			return null;
		}
		
		protected override UserMessage DoGetValidationPropertyError(string propertyName) {
			return null;
		}
	}
}
