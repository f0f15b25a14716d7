/*
 * Main window code-behind for the kiosk generator: it owns a MainWindowModel and sends button
 * clicks to that model, to the application's settings, or to new operations built on the
 * application's OperationController. Progress from every operation added to OperationsInfo is sent
 * to the status bar through UpdateProgress, which keeps the start time of the current run in
 * _resizeStartDate. Event handling loads, creates or saves the model's CurrentEvent; import,
 * publish and archive actions read CurrentCollection or CurrentEvent. The Model setter must run
 * before anything that relies on OnModelPropertyChanged, and ctlOrders can only be assigned once
 * InitializeComponent has created it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using System.Media;
using Priveria.PhotoMill.Model.Delivery;
using Priveria.PhotoMill.Model.Products;
using System.ComponentModel;
using System.Collections.Specialized;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.OperationsSettings;
using Priveria.PhotoKioskGenerator.Operations;
using Priveria.WPF;
using Priveria.WPF.Controls;
using Priveria.WPF.UI;
using Priveria.WPF.Exceptions;
using Priveria.PhotoKioskGenerator.Model;
using PhotoKioskGenerator;

using Microsoft.WindowsAPICodePack.Dialogs;

namespace Priveria.PhotoKioskGenerator
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set only when a progress report of 0 arrives, and read by the "Finished" message to show
		/// the elapsed time.
		/// </summary>
		DateTime _resizeStartDate;
		MainWindowModel _model;

		public MainWindow()
		{

			// Assigning through the property, not the field, subscribes to the model's
			// PropertyChanged. The control assignment has to wait until InitializeComponent has
			// created ctlOrders.
			Model = new MainWindowModel((App)Application.Current);
			InitializeComponent();
			ctlOrders.Model = Model.OrdersListModel;
			Model.Application.OperationController.OperationsInfo.CollectionChanged += OnOperationsInfoChanged;
		}

		/// <summary>
		/// The status bar follows the progress of each operation that is added to the Operations panel.
		/// </summary>
		void OnOperationsInfoChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are handled. Resets and removals carry no new items and are ignored.
			if (e.NewItems == null)
				return;

			foreach (OperationInfo operationInfo in e.NewItems)
			{
				// Each added operation gets its own handler, and all of them write to the one
				// status bar. With several operations running, the most recent report is what
				// shows.
				operationInfo.PropertyChanged += (infoSender, infoArgs) =>
				{
					if (infoArgs.PropertyName == "Progress")
						UpdateProgress(operationInfo.Progress, 100);
				};
			}
		}

		public MainWindowModel Model
		{
			get
			{
				return _model;
			}
			set
			{
				// Reassigning the same instance does nothing, which stops the handler from being
				// subscribed twice.
				if (_model == value)
					return;

				// Unhooking the previous model ensures that only the current model can change
				// ctlOrders.
				if (_model != null)
					_model.PropertyChanged -= OnModelPropertyChanged;

				_model = value;

				if (_model != null)
					_model.PropertyChanged += OnModelPropertyChanged;
			}
		}

		/// <summary>
		/// The model properties are bound to controls in the XAML. But since those controls are hosted here in the code-behind, we have to respond to
		/// property change events of the model here so that the model properties become wired up.
		/// </summary>
		void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "OrdersListModel":
					// Clears the orders control when the model is null, so it never keeps a list
					// from an old model.
					ctlOrders.Model = Model != null ? Model.OrdersListModel : null;
					break;
			}
		}

		void UpdateProgress(int itemsProcessed, int itemsTotal)
		{
			// Any value below the total counts as still running. For example, (40, 100) shows "40
			// of 100 images processed" and sets the bar to 40. Values of 100 or more take the
			// finished branch.
			if (itemsProcessed < itemsTotal)
			{
				if (itemsProcessed == 0)
					_resizeStartDate = DateTime.Now;

				// BeginInvoke queues each update on the control's UI thread, so this method can be
				// called from whatever thread raises the operation's PropertyChanged.
				statusBarTaskDetail.Dispatcher.BeginInvoke(new Action(() => statusBarTaskDetail.Content = "Processing Images ..."));

				string progressDetail = String.Format("{0} of {1} images processed", itemsProcessed, itemsTotal);
				statusBarTaskProgressLabel.Dispatcher.BeginInvoke(new Action(() => statusBarTaskProgressLabel.Content = progressDetail));
				statusBarTaskDetail.Dispatcher.BeginInvoke(new Action(() => statusBarTaskProgressLabel.Content = progressDetail));
				statusBarTaskProgress.Dispatcher.BeginInvoke(new Action(() =>
					{
						// The cast to double keeps the division from being integer division.
						// Without it, (40, 100) would give 0 rather than 40.
						statusBarTaskProgress.Value = ((double)itemsProcessed / itemsTotal) * 100;
						statusBarTaskProgress.Visibility = Visibility.Visible;
					}));
				return;
			}
			else
			{
				// Elapsed time is measured from the last progress report of 0. The message is
				// formatted with a TimeSpan's default string.
				string progressDetail = String.Format("Finished processing {0} images in {1}", itemsProcessed, DateTime.Now.Subtract(_resizeStartDate));
				statusBarTaskDetail.Dispatcher.BeginInvoke(new Action(() => statusBarTaskDetail.Content = progressDetail));
			}

			// Runs only after the finished branch, because the running branch returns early. It
			// clears the label and hides the bar.
			statusBarTaskProgressLabel.Dispatcher.BeginInvoke(new Action(() => statusBarTaskProgressLabel.Content = ""));
			statusBarTaskProgress.Dispatcher.BeginInvoke(new Action(() => statusBarTaskProgress.Visibility = Visibility.Collapsed));
		}

		private void pathOutputSlideshow_Click(object sender, RoutedEventArgs e)
		{
			UIShellHelper.OpenHyperlinkTag(pathOutputSlideshow);
		}

		private void pathOutputGallery_Click(object sender, RoutedEventArgs e)
		{
			UIShellHelper.OpenHyperlinkTag(pathOutputGallery);
		}

		private void urlOutputGallery_Click(object sender, RoutedEventArgs e)
		{
			UIShellHelper.OpenHyperlinkTag(urlOutputGallery);
		}

		private void btServerStart_Click(object sender, RoutedEventArgs e)
		{
			Model.GalleryServerStart();
		}

		private void btServerStop_Click(object sender, RoutedEventArgs e)
		{
			Model.GalleryServerStop();
		}

		/// <summary>
		/// Saves an <see cref="Event"/> back to it's settings file.
		/// </summary>
		private void btSaveEvent_Click(object sender, RoutedEventArgs e)
		{
			if (Model == null || Model.CurrentEvent == null)
				return;

			// Does nothing when no event is loaded, so the button is harmless before a load or a
			// new event.
			Model.CurrentEvent.Save();
		}

		/// <summary>
		/// Loads an <see cref="Event"/> settings file. The user is presented with a Windows common dialog with which to browse to the file.
		/// </summary>
		private void btLoadEvent_Click(object sender, RoutedEventArgs e)
		{
			App app = Model.Application;

			// The dialog opens in the configured events directory and shows only files with
			// Event.FileExtension.
			CommonOpenFileDialog dialog = new CommonOpenFileDialog
			{
				IsFolderPicker = false,
				InitialDirectory = app.Settings.EventsDirectory
			};
			dialog.Filters.Add(new CommonFileDialogFilter("Event Settings Files", Event.FileExtension));

			CommonFileDialogResult dialogResult = dialog.ShowDialog();
			if (dialogResult != CommonFileDialogResult.Ok)
				return;

			string settingsFile = dialog.FileName;

			if (String.IsNullOrEmpty(settingsFile))
			{
				MessageBox.Show("You must select an event", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (!File.Exists(settingsFile))
			{
				MessageBox.Show("The file could not be found", "File not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			try
			{
				// The file is not read here. Its name without the extension is used as a key into
				// the events already in settings, so "Party" plus the extension looks up "Party",
				// and a file whose name matches no known event is refused.
				string eventName = Path.GetFileNameWithoutExtension(settingsFile);

				Event eventSettings;
				if (!Model.Application.Settings.Events.TryGetValue(eventName, out eventSettings))
				{
					MessageBox.Show("An error occured while opening the event settings file", "Unable to load event", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// Setting CurrentEvent on the model is what switches the window to the chosen
				// event.
				Model.CurrentEvent = eventSettings;
			}
			catch (Exception exception)
			{
				ExceptionHandler.DisplayException(exception, this, "There was an error while loading the collection");
			}
		}

		/// <summary>
		/// Creates a new event settings file
		/// </summary>
		private void btNewEvent_Click(object sender, RoutedEventArgs e)
		{
			App app = Model.Application;

			// The new event is built against the application settings, and the dialog edits the
			// collection of that event.
			Event eventSettings = new Event(app.Settings);
			// Without a collection template the event still gets its default collection.
			if (!eventSettings.ApplyDefaultTemplate())
				eventSettings.EnsureDefaultCollection();

			// The dialog edits this catalog in place. If it is cancelled, the event is dropped
			// without being saved.
			ImageCollection inputImageCatalog = eventSettings.DefaultImageCollection.Collection;

			NewEventDialog newEventUi = new NewEventDialog
			{
				Model = inputImageCatalog,
				Owner = this
			};

			if (newEventUi.ShowDialog() != true)
				return;

			// The event's Name and Label come from the catalog's Name and Title as entered in the
			// dialog, and the event is saved before it becomes current.
			eventSettings.Name = inputImageCatalog.Name;
			eventSettings.Label = inputImageCatalog.Title;
			eventSettings.Save();
			Model.CurrentEvent = eventSettings;
		}

		/// <summary>
		/// This action creates an ImportOperation with the current event and an optional PublishOperation, then queues them for execution.
		/// </summary>
		private void btImport_Click(object sender, RoutedEventArgs e)
		{
			// The import settings are built from the current collection, and the dialog may also
			// fill in PublishSettings.
			var importSettings = new ImageImportOperationSettings(Model.CurrentCollection);
			var importDialog = new ImportDialog { Model = importSettings, Owner = this };

			if (importDialog.ShowDialog() != true)
				return;

			// Check for invalid publishing settings (eg. if no slideshow or gallery targets have proper output paths)
			PublishOperationSettings publishSettings = null;
			// Publish settings are kept only if they produce a gallery or a slideshow. Otherwise
			// nothing is published after the import.
			if (importSettings.PublishSettings != null)
			{
				if (importSettings.PublishSettings.GalleryIsGenerated || importSettings.PublishSettings.SlideshowIsGenerated)
					publishSettings = importSettings.PublishSettings;
			}
			// The publish settings are taken off the import settings, so the import operation runs
			// without them and publishing gets its own operation.
			importSettings.PublishSettings = null;

			// Validation happens before anything is created, so invalid publish settings stop the
			// import as well.
			if (publishSettings != null && !publishSettings.IsValid)
			{
				MessageBox.Show(((IDataErrorInfo)publishSettings).Error, "Invalid Slideshow Selections", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			OperationsPanelExpander.IsExpanded = true;
			// The operation is built with the controller and is not kept here. The import is
			// created before the publish so that publishing follows it.
			new ImageImportOperation(Model.Application.OperationController, importSettings);

			if (publishSettings != null)
				new PublishOperation(Model.Application.OperationController, publishSettings);

		}

		/// <summary>
		/// This action creates an PublishOperations with the current event and queues it for execution.
		/// </summary>
		private void btSync_Click(object sender, RoutedEventArgs e)
		{
			// The settings are validated before the dialog opens and again after it closes,
			// because the dialog can change them.
			var publishSettings = new PublishOperationSettings(Model.CurrentCollection);

			// Show validation error and abort if the images are not validated
			if (!publishSettings.IsValid)
			{
				MessageBox.Show(((IDataErrorInfo)publishSettings).Error, "Invalid Slideshow Selections", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			var publishDialog = new PublishDialog { Model = publishSettings, Owner = this };

			if (publishDialog.ShowDialog() != true)
				return;

			// Re-validate the event according because it may have been changed in the dialog
			if (!publishSettings.IsValid)
			{
				MessageBox.Show(((IDataErrorInfo)publishSettings).Error, "Invalid Slideshow Selections", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// Settings can be valid and still publish nothing. That case is refused rather than
			// starting an empty operation.
			if (!publishSettings.GalleryIsGenerated && !publishSettings.SlideshowIsGenerated)
			{
				MessageBox.Show("You have not selected any publishing destinations to update. Please choose at least one of Slideshow and Gallery for update", "Nothing to do",
					MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			OperationsPanelExpander.IsExpanded = true;
			new PublishOperation(Model.Application.OperationController, publishSettings);
		}

		private void btOpenAllDirectory_Click(object sender, RoutedEventArgs e)
		{
			UIShellHelper.OpenDirectory(Model.CurrentCollection.ImageCatalogPath, true);
		}

		private void OnOperationsListClick(object sender, RoutedEventArgs e)
		{
			// Clicks from all buttons inside the operations list bubble up to this handler. The
			// button's Tag chooses the action and its DataContext gives the operation row.
			var button = e.OriginalSource as ButtonBase;
			if (button == null)
				return;

			OperationInfo selectedOperation = button.DataContext as OperationInfo;
			// A button without a Tag gets an empty string, which matches no case and is ignored.
			string buttonType = button.Tag != null ? button.Tag.ToString() : "";
			switch (buttonType)
			{
				#region DetailsButton
				case "DetailsButton":
					{
						if (selectedOperation == null)
						{
							MessageBox.Show("Internal Error: Could not establish which operation the detail button relates to. Cannot show detail.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						// The key is built from the operation's Id, so every operation gets a key
						// of its own.
						string containerKey = String.Format("OperationResultLog_{0}", selectedOperation.Id);
						// The operation is passed as state and handed back to the content callback
						// below, which builds the window body.
						ContainerWindow.Show(containerKey, String.Format("Result Detail: {0}", selectedOperation.Label), ContainerWindowEditMode.ReadOnly, OnOperationsListClick_GetDetailsTextbox, selectedOperation);
					}
					break;
				#endregion DetailsButton
				#region CancelButton
				case "CancelButton":
					{
						if (selectedOperation == null)
						{
							MessageBox.Show("Internal Error: Could not establish which operation the cancel button relates to. Cannot cancel operation.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						// Passes true to the operation's Cancel.
						selectedOperation.Cancel(true);
					}
					break;
				#endregion CancelButton
			}
		}

		/// <summary>
		/// Content callback for ContainerWindow.Show. If the state is not an OperationInfo, it
		/// returns a short notice rather than throwing.
		/// </summary>
		UIElement OnOperationsListClick_GetDetailsTextbox(string operationKey, object operationInfo)
		{
			var opInfo = operationInfo as OperationInfo;
			if (opInfo == null)
				return new TextBlock { Text = "Could not get operation information" };

			// A read-only TextBox, rather than a TextBlock, lets the user select and copy the
			// result log. IsEnabled is set so that selection works.
			var textBox = new TextBox
			{
				Text = opInfo.ResultLog,
				TextWrapping = TextWrapping.WrapWithOverflow,
				IsReadOnly = true,
				IsEnabled = true,
				Padding = new Thickness(5),
				BorderBrush = Brushes.Transparent,
				BorderThickness = new Thickness(0)
			};
			var scrollViewer = new ScrollViewer
			{
				Content = textBox,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Background = Brushes.White,
				BorderBrush = Brushes.Transparent,
				BorderThickness = new Thickness(0)
			};

			return scrollViewer;
		}

		private void btViewGallery_Click(object sender, RoutedEventArgs e)
		{
			// GalleryOutputUrl may be a URL or a path, which is why the helper that accepts either
			// is used.
			UIShellHelper.OpenUrlOrPath(Model.CurrentCollection.GalleryOutputUrl);
		}

		private void btOpenSlideshowDirectory_Click(object sender, RoutedEventArgs e)
		{
			UIShellHelper.OpenDirectory(Model.CurrentCollection.SlideshowOutputDirectory, true);
		}

		private void btBrowseSlideshowInterstitialSlidePath_Click(object sender, RoutedEventArgs e)
		{
			CommonOpenFileDialog dialog = new CommonOpenFileDialog
			{
				EnsurePathExists = true,
				EnsureFileExists = false,
				AllowNonFileSystemItems = true,
				Multiselect = false,
				IsFolderPicker = true,
				InitialDirectory = Model.CurrentCollection.SlideshowInterstitialSlidePath,
				Title = "Select a folder containing slide images"
			};

			// Cancel and None both abort. Only Ok continues.
			switch (dialog.ShowDialog())
			{
				case CommonFileDialogResult.Cancel:
				case CommonFileDialogResult.None:
					return;
				case CommonFileDialogResult.Ok:
					break;
			}

			if (string.IsNullOrEmpty(dialog.FileName))
			{
				MessageBox.Show("You must select a folder", "Nothing selected", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// The chosen folder goes into the text box rather than the model, so any change to the
			// model depends on that control.
			txtSlidesInterstitialPath.Text = dialog.FileNames.FirstOrDefault();
		}

		private void btShowSlideshowInterstitialSlides_Click(object sender, RoutedEventArgs e)
		{
			string slideshowInterstitialSlidePath = Model.CurrentCollection.SlideshowInterstitialSlidePath;
			// Checks for an empty path first, so the shell is never asked to open an empty folder.
			if (string.IsNullOrEmpty(slideshowInterstitialSlidePath))
			{
				MessageBox.Show("You must choose a folder containing JPEG images to use as interstitial slides", "Cannot show slide files", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			UIShellHelper.OpenDirectory(slideshowInterstitialSlidePath, false);
		}

		/// <summary>
		/// In response to the archive button, this function copies the collection and collection images to the previously selected destination drive.
		/// </summary>
		private void btArchive_Click(object sender, RoutedEventArgs e)
		{
			// The drive must be chosen in the archive drive control first, and the checks run
			// before the confirmation prompt.
			DriveInfo drive = ctlArchiveDrives.Model.SelectedDrive;
			if (drive == null)
			{
				MessageBox.Show("You must selecte a drive from the list above to write the archive to.", "Please select a Destination Drive", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			if (Model.CurrentEvent == null)
			{
				MessageBox.Show("There is no event currently loaded. Create a new event, or open an existing event in order to use this archive function.", "No Event Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			MessageBoxResult result = MessageBox.Show(string.Format("Are you sure you would like to copy this event's data (images and order details) to drive {0}", drive.Name), "Confirm Archive Copy", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result != MessageBoxResult.Yes)
				return;

			var archiveContext = new ArchiveContext(drive);

			// The drive list is swapped for the progress indicator, and DoEvents lets that change
			// render before the copy runs on this thread.
			ctlArchiveDrives.Visibility = Visibility.Hidden;
			ctlArchiveIndicator.Visibility = Visibility.Visible;
			UiServices.DoEvents();

			// A failed copy, such as a full or removed drive, is reported, and the drive list comes
			// back either way.
			try
			{
				// Create delivery settings and product templates
				foreach (DeliverySettings ds in Model.Application.Settings.DeliverySettings)
					ds.Archive(archiveContext);

				// Delivery settings are archived first, then products, then the event itself.
				foreach (Product product in Model.Application.Settings.Products)
					product.Archive(archiveContext);

				// Archive Event
				Model.CurrentEvent.Archive(archiveContext);
			}
			catch (Exception exception)
			{
				ExceptionHandler.DisplayException(exception, this, "There was an error while archiving the event");
				// On failure the method returns after the finally block has restored the drive
				// list, so the success message appears only when every archive step completed.
				return;
			}
			finally
			{
				ctlArchiveDrives.Visibility = Visibility.Visible;
				ctlArchiveIndicator.Visibility = Visibility.Hidden;
				UiServices.DoEvents();
			}

			// The target folder shown to the user is computed from the same archive context that
			// was used for the copy.
			MessageBox.Show(String.Format("The Event {0} has been successfully archived to Drive {1}. You will find the files under {2}",
				Model.CurrentEvent.Label, drive.Name, Model.CurrentEvent.GetArchiveDirectory(archiveContext)),
				"Archive Completed", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}
}
