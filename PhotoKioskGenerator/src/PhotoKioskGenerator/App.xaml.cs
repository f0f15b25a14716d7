/*
 * The application object that a single-instance launcher starts: its constructor loads settings
 * and, when their directories are empty, saves default delivery settings and image-package
 * products before the XAML is initialised. Setting CurrentEvent sets CurrentCollection, and each
 * change of collection stops the gallery web server and starts it again on the new collection's
 * gallery output directory. The remote server starts and stops together with the gallery server.
 * Property change notifications keep bound controls in step. Critical exceptions are logged, shown
 * and end the application, while warnings are only logged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Threading;

using PhotoKioskGenerator;

using System.ComponentModel;
using System.Threading;

using Microsoft.Shell;

using Priveria.PhotoKioskGenerator;
using Priveria.PhotoKioskGenerator.Communication;
using Priveria.PhotoKioskGenerator.Operations;
using Priveria.PhotoKioskGenerator.Properties;

using Priveria.PhotoMill;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.Products;
using Priveria.PhotoMill.Model.Delivery;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Logging;

using System.Diagnostics;

using CassiniDev;
using System.Net;


namespace PhotoKioskGenerator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApplication, IApplication, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// The four ids are the keys for the default delivery settings.
        /// DoInitializeDeliverySettings saves settings under them, and
        /// DoInitializeProductsGenerateImageProduct looks them up in Settings.DeliverySettings, so
        /// both places must use these same constants.
        /// </summary>
        private static readonly Guid DELIVERY_SETTINGS_ID_GBR_INET_L1 = new Guid("{E2E52A03-D984-4DD7-BDFC-18FCC91C5AF8}");
        private static readonly Guid DELIVERY_SETTINGS_ID_GBR_INET_L2 = new Guid("{9F04C71E-66DE-4632-85BE-FB7483C5E4CF}");
        private static readonly Guid DELIVERY_SETTINGS_ID_GBR_USB_L1 = new Guid("{5D79D02B-0435-4C25-A49F-DA2D77A99FD0}");
        private static readonly Guid DELIVERY_SETTINGS_ID_GBR_USB_L2 = new Guid("{B6C47AC5-BD44-4266-A320-855F71617557}");
        #endregion

        public OperationController OperationController { get; private set; }
        public PhotoMillLogWriter EventLogWriter { get; private set; }
        /// <summary>
        /// RemoteServerStart creates this object the first time it runs, so it stays null until the
        /// gallery server first starts; this is why RemoteServerStop checks for null.
        /// </summary>
        public PhotoMillRemoteServer RemoteServer { get; private set; }
        public ApplicationSettings Settings { get; private set; }

        /// <summary>
        /// Only the CurrentCollection setter assigns this field, so every change raises the
        /// notifications and restarts the server.
        /// </summary>
        private ImageCollection _currentCollection;
        public Event CurrentEvent { 
            get { 
                return _currentEvent; 
            } 
            // A null event, a missing default image collection or a missing collection each set
            // the current collection to null. Through the CurrentCollection setter, that stops a
            // running gallery server and leaves it stopped.
            set { 
                _currentEvent = value;
                if ((_currentEvent == null) || (_currentEvent.DefaultImageCollection == null) || (_currentEvent.DefaultImageCollection.Collection == null))
                {
                    this.CurrentCollection = null;
                }
                else
                {
                    var collection = _currentEvent.DefaultImageCollection.Collection;
                    // LoadDetail is set to Full, which loads the images, before the collection is assigned, so
                    // anything triggered by the assignment, such as restarting the gallery server,
                    // sees a collection set to load its images.
                    collection.LoadDetail = PersistentObjectLoadDetail.Full;
                    this.CurrentCollection = collection;
                }
            }
        }
        private Event _currentEvent;

        public ImageCollection CurrentCollection { 
            get { 
                return _currentCollection; 
            } 
            set {
                // Assigning the same collection again returns here, so it raises no notifications
                // and does not restart a running gallery server.
                if (_currentCollection == value)
                {   // nothing to do here 
                    return;
                }

                // bind it
                _currentCollection = value;

                // tell the world something changed
                OnPropertyChanged("CurrentCollection");
                // CurrentCollectionIsValid is derived from the collection, so it needs its own
                // notification for bound controls.
                OnPropertyChanged("CurrentCollectionIsValid");

                // if the server is currently running then restart it
                if (this.GalleryServerIsRunning)
                {   
                   // The server object is built with the base directory passed in, so it has to be
                   // stopped and recreated to serve the new collection's directory.
                   this.GalleryServerStop();
                }
                // just in case 
                if ((! GalleryServerIsRunning) && (_currentCollection != null) && (Directory.Exists(_currentCollection.GalleryOutputDirectory)))
                {
                   // If the web server throws, GalleryServerStart shows an error box and returns
                   // false; this setter ignores the result.
                   GalleryServerStart();
                }
            }
        }

        public bool CurrentCollectionIsValid { get { return (_currentCollection != null); } }

        #region constructor and shutdown
        /// <summary>
        /// Settings must be created first, because EnsureSettingsData and every default object it
        /// builds take this.Settings. The default settings files are written before
        /// InitializeComponent runs.
        /// </summary>
        public App()
        {
            this.Settings = new Priveria.PhotoKioskGenerator.Properties.Settings().GetApplicationSettings();
            this.OperationController = new OperationController();
            this.EventLogWriter = new Priveria.PhotoMill.Logging.PhotoMillLogWriter();
            this.EnsureSettingsData();
            InitializeComponent();

        }

        // Checks for existing delivery and product settings files in their
        // directories and adds the defaults if they are missing.
        public void EnsureSettingsData()
        {
            var state = this.Settings.State;

            // Delivery settings are seeded before products because each generated product looks up
            // its delivery options by these same ids. A single existing file matching the mask is
            // enough to skip all four defaults.
            if (!DirectoryHasFiles(Settings.DeliverySettingsDirectory, DeliverySettings.FileMask))
            {
                DoInitializeDeliverySettings();
            }

            if (!DirectoryHasFiles(Settings.ProductSettingsDirectory, Product.FileMask))
            {
                DoInitializeProducts();
            }
        }

        //
        // Default Products include the following:
        //
        private void DoInitializeProducts()
        {

            /* GBR-PHOTO-1 PACKAGE */
            var id = new Guid("{BAA84009-B36D-43D6-8198-D1625490D5F7}");
            // Seven fixed-price packages are built and saved, each under a fixed id. Prices rise
            // by 15 per photo, from 25 for one photo to 100 for six. The unlimited package costs
            // 120.
            var code = "GBR-PHOTO1"; var label = "GBR 1 Photo Package"; var description = "Includes your choice of one photo on a souvenir USB thumb drive, plus 20 bonus reef images"; var minImages = 1; var maxImages = 1; 
            var price = 25m; var bonusImageCount = 20;
            // Each option takes its own delivery settings: the L1 pair for the packages with 20
            // bonus images, the L2 pair for those with 100.
            var usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L1;
            var inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L1; var usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                            inetDeliverySettingsGuid, usbAdditionalPrice).Save();

            /* GBR-PHOTO-2 PACKAGE */
            id = new Guid("{3D6EEECE-C874-4A5D-B7EE-211E0A01E1D5}");
            code = "GBR-PHOTO2"; label = "GBR 2 Photo Package"; 
            // For packages one to six, the minimum and the maximum are the same number, so each
            // package takes exactly its photo count.
            description = "Includes your choice of up to two photos on a souvenir USB thumb drive, plus 20 bonus reef images"; minImages = 2; maxImages = 2;
            price = 40m; bonusImageCount = 20;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L1;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L1; usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();

           /* GBR-PHOTO-3 PACKAGE */
            id = new Guid("{563D1893-B6C5-4C41-B09E-3081629898C1}");
            code = "GBR-PHOTO3"; label = "GBR 3 Photo Package";
            description = "Includes your choice of up to three photos on a souvenir USB thumb drive, plus 20 bonus reef images"; minImages = 3; maxImages = 3;
            price = 55m; bonusImageCount = 20;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L1;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L1; usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();

            /* GBR-PHOTO-4 PACKAGE */
            id = new Guid("{25940858-3ED2-4325-B92D-BE78EB733087}");
            code = "GBR-PHOTO4"; label = "GBR 4 Photo Package";
            // From four photos up, the bonus count goes from 20 to 100 and the L2 delivery
            // settings are used.
            description = "Includes your choice of up to four photos on a souvenir USB thumb drive, plus 100 bonus reef images"; minImages = 4; maxImages = 4;
            price = 70m; bonusImageCount = 100;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L2;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L2; usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();

            /* GBR-PHOTO-5 PACKAGE */
            id = new Guid("{64F5BCAD-A37F-4E0D-993E-DF868A40FE84}");
            code = "GBR-PHOTO5"; label = "GBR 5 Photo Package";
            description = "Includes your choice of up to five photos on a souvenir USB thumb drive, plus 100 bonus reef images"; minImages = 5; maxImages = 5;
            price = 85m; bonusImageCount = 100;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L2;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L2; usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();

            /* GBR-PHOTO-6 PACKAGE */
            id = new Guid("{A64549DE-8E00-4651-A51A-12ADD06FD8A5}");
            code = "GBR-PHOTO6"; label = "GBR 6 Photo Package";
            description = "Includes your choice of up to six photos on a souvenir USB thumb drive, plus 100 bonus reef images"; minImages = 6; maxImages = 6;
            price = 100m; bonusImageCount = 100;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L2;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L2; usbAdditionalPrice = 15m;
            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();

            /* GBR-PHOTOn PACKAGE */
            id = new Guid("{89D5B7FD-E14B-45ED-8959-CA2DA0AEC3AA}");
            code = "GBR-PHOTOX"; label = "GBR Unlimited Photo Package";
            // The unlimited package starts at 7 photos, one above the largest fixed package, and
            // uses -1 as its maximum. The open-ended option group and the extra-USB quantity use
            // the same -1 value.
            description = "Includes your choice of as many photos as you like on a souvenir USB thumb drive, plus 100 bonus reef images"; minImages = 7; maxImages = -1;
            price = 120m; bonusImageCount = 100;
            usbDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_USB_L2;
            inetDeliverySettingsGuid = DELIVERY_SETTINGS_ID_GBR_INET_L2; usbAdditionalPrice = 15m;

            DoInitializeProductsGenerateImageProduct(id, code, label, description, minImages, maxImages, price, bonusImageCount, usbDeliverySettingsGuid,
                inetDeliverySettingsGuid, usbAdditionalPrice).Save();
        }

        /// <summary>
        /// Builds an unsaved product with two option groups. Both groups share the package's image
        /// limits. "Delivery Options" (display order 0) lets the customer pick one or both of USB
        /// and INET, each at most once. "Additional Options" (display order 1) holds extra USB
        /// drives priced at usbAdditionalPrice each. The caller saves the result.
        /// </summary>
        private ImageProduct DoInitializeProductsGenerateImageProduct(Guid id, string code, string label, string description, 
            int minImages, int maxImages, decimal price, int bonusImageCount, Guid usbDeliverySettingsGuid,
                            Guid inetDeliverySettingsGuid, decimal usbAdditionalPrice)
        {
            var product = new ImageProduct(this.Settings)
            {
                Id = id,
                Name = code,
                Label = label,
                Description = description,
                MinimumImages = minImages,
                MaximumImages = maxImages,
                PricingModel = ProductPricingModel.FixedPrice,
                Price = price
            };

            // The group gets a fresh random id on each call, unlike the fixed product id. Minimum
            // 1 and maximum 2 selectable means at least one delivery method is required and both
            // may be chosen.
            var requiredOptions = new ProductOptionGroup(this.Settings)
            {
                DisplayOrder = 0,
                Id = Guid.NewGuid(),
                Label = "Delivery Options",
                MaximumProductsSelectable = 2,
                MinimumProductsSelectable = 1
            };
            var requiredAvailableProducts = requiredOptions.Products;

            // Settings.DeliverySettings is indexed by the id passed in. With bonusImageCount 20,
            // the label reads "USB Thumb Disk with 20 Bonus Images".
            requiredAvailableProducts.Add(new DeliveryProduct(this.Settings)
            {
                Name = "USB",
                Label = String.Format("USB Thumb Disk with {0} Bonus Images", bonusImageCount),
                DeliverySettings = this.Settings.DeliverySettings[usbDeliverySettingsGuid],
                MinimumImages = minImages,
                MaximumImages = maxImages,
                MinimumQuantity = 0,
                MaximumQuantity = 1
            });

            // This entry sets PricingModel to the enum's default value explicitly, while the USB
            // entry above leaves it unset.
            requiredAvailableProducts.Add(new DeliveryProduct(this.Settings)
            {
                Name = "INET",
                Label = String.Format("Email/Internet Delivery with {0} Downloadable Bonus Images", bonusImageCount),
                DeliverySettings = this.Settings.DeliverySettings[inetDeliverySettingsGuid],
                MinimumImages = minImages,
                MaximumImages = maxImages,
                PricingModel = default(ProductPricingModel),
                MinimumQuantity = 0,
                MaximumQuantity = 1
            });

            product.Options.Add(requiredOptions);

            // A minimum of 0 makes this whole group optional.
            var additionalOptions = new ProductOptionGroup(this.Settings)
            {
                DisplayOrder = 1,
                Id = Guid.NewGuid(),
                Label = "Additional Options",
                MaximumProductsSelectable = -1,
                MinimumProductsSelectable = 0
            };
            var additionalAvailableProducts = additionalOptions.Products;

            // Extra drives reuse the package's USB delivery settings. They are the only option
            // with a price of their own, 15 per drive for every default package.
            additionalAvailableProducts.Add(new DeliveryProduct(this.Settings)
            {
                Name = "USB-EXTRA",
                Label = String.Format("Additional USB Thumb Disk with {0} Bonus Images", bonusImageCount),
                DeliverySettings = this.Settings.DeliverySettings[usbDeliverySettingsGuid],
                MinimumImages = minImages,
                MaximumImages = maxImages,
                MinimumQuantity = 0,
                MaximumQuantity = -1,
                PricingModel = ProductPricingModel.FixedPrice,
                Price = usbAdditionalPrice
            });

            product.Options.Add(additionalOptions);
            return product;
        }

        //
        // Default Delivery methods 
        private void DoInitializeDeliverySettings()
        {
            // Delivery Settings Initialize

            var gbrInet1 = new InternetDeliverySettings(this.Settings);
            gbrInet1.Id = DELIVERY_SETTINGS_ID_GBR_INET_L1; // Setting the id is part of the init process
            gbrInet1.Name = "GBR-INET-L1"; gbrInet1.Notes = "Internet delivery for small packages (with 20 stock images)";
            // Both internet settings keep delivered content for 90 days and name the same delivery
            // server. Only the id, name and notes tell L1 from L2.
            gbrInet1.ContentDeliveryServer = "https://photography.example"; gbrInet1.ContentDeliveryRetentionPeriodDays = 90;
            gbrInet1.Save();
            var gbrInet2 = new InternetDeliverySettings(this.Settings);
            gbrInet2.Id = DELIVERY_SETTINGS_ID_GBR_INET_L2; // Setting the id is part of the init process
            gbrInet2.Name = "GBR-INET-L2"; gbrInet2.Notes = "Internet delivery for large packages (with 100 stock images)";
            gbrInet2.ContentDeliveryServer = "https://photography.example"; gbrInet2.ContentDeliveryRetentionPeriodDays = 90;
            gbrInet2.Save();

            // The USB settings set only the id, name and notes, and each one is saved as soon as
            // it is filled in.
            var gbrUsb1 = new UsbMediaDeliverySettings(this.Settings);
            gbrUsb1.Id = DELIVERY_SETTINGS_ID_GBR_USB_L1; // Setting the id is part of the init process
            gbrUsb1.Name = "GBR-USB-L1"; gbrUsb1.Notes = "USB delivery for small packages (with 20 stock images)";
            gbrUsb1.Save();
            var gbrUsb2 = new UsbMediaDeliverySettings(this.Settings);
            gbrUsb2.Id = DELIVERY_SETTINGS_ID_GBR_USB_L2; // Setting the id is part of the init process
            gbrUsb2.Name = "GBR-USB-L2"; gbrUsb2.Notes = "USB delivery for large packages (with 100 stock images)";
            gbrUsb2.Save();
        }

        /// <summary>
        /// Returns true at the first matching file. Directory.GetFiles throws if the directory does
        /// not exist, so a missing settings directory raises an exception instead of counting as
        /// empty.
        /// </summary>
        private bool DirectoryHasFiles(string directory, string filePattern)
        {
            foreach (var file in Directory.GetFiles(directory, filePattern))
            {
                return true;
            }
            return false;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            // The main window is created only after the base startup handling has run.
            MainWindow window = new MainWindow();
            window.Show();            
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // The operation controller is disposed first. Then the gallery server is stopped, and
            // the remote server with it.
            OperationController.Dispose();
            this.GalleryServerStop();
        }
        #endregion

        #region ISingleInstanceApplication Members
        /// <summary>
        /// Whatever arguments the other launch passed, this shows the single-instance message and
        /// returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args != null && args.Count > 1)
            {
                AppStartup.ShowSingleInstanceMessage();
            }
            else
            {
                AppStartup.ShowSingleInstanceMessage();
            }
            return true;
        }
        #endregion

        #region Gallery Server
        public bool GalleryServerIsRunning { 
            get {
                return _galleryServerIsRunning;
            }
            private set
            {
                // Equal values return early, so notifications fire only on a real change. Both
                // names are raised because GalleryServerIsStopped is the negation of this
                // property.
                if (_galleryServerIsRunning == value) return;
                _galleryServerIsRunning = value;
                OnPropertyChanged("GalleryServerIsRunning");
                OnPropertyChanged("GalleryServerIsStopped");
            }
        }

        public bool GalleryServerIsStopped
        {
            get { return (!this.GalleryServerIsRunning); }
        }

        private bool _galleryServerIsRunning = false;

        /// <summary>
        /// Starts the web server that serves the gallery output of the current collection
        /// </summary>
        public bool GalleryServerStart()
        {
            // Each refusal shows a warning box and returns false, leaving both servers as they
            // were.
            if (GalleryServerIsRunning)
            {
                MessageBox.Show("The Gallery Server is already running", "Gallery server already running", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;            
            }
            if (!this.CurrentCollectionIsValid)
            {
                MessageBox.Show("You must create or open a collection before the Gallery server can be started", "Choose a Collection", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            try
            {
                this.GalleryServer = new CassiniDev.Server(80, "/", this.GalleryServerBaseDirectory,
                    new IPAddress(0L), "", false, false);
                this.GalleryServer.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("There was an error starting the Gallery Server. The error was \"{0}\"", ex.Message), "Error Starting Gallery Server", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // The running flag is set and the remote server started only after the web server has
            // started without throwing.
            GalleryServerIsRunning = true;
            this.RemoteServerStart();
            return true;
        }

        public void GalleryServerStop()
        {
            // This runs even when nothing was started: the flag is cleared and the remote server
            // stopped either way. The disposed server object stays in GalleryServer until the next
            // start replaces it.
            if (this.GalleryServer != null)
            {
                this.GalleryServer.Dispose();
            }
            GalleryServerIsRunning = false;
            this.RemoteServerStop();
        }

        public CassiniDev.Server GalleryServer { get; private set; }

        public string GalleryServerBaseDirectory {
            get
            {
                // Returns an empty string when there is no collection. GalleryServerStart checks
                // for a collection first, so the web server never receives that value.
                if (!this.CurrentCollectionIsValid)
                {
                    return "";
                }

                return this.CurrentCollection.GalleryOutputDirectory;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region ShowMessage

        public void ShowMessage(string notice)
        {
            // BeginInvoke queues the message on the UI dispatcher and returns at once, so any
            // thread can call this without waiting for the box to close.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ParameterizedThreadStart(DoShowMessage), notice);
        }

        private void DoShowMessage(object notice)
        {
            // A null notice shows nothing. Any other object is shown through its ToString, with
            // the main window as the box's owner.
            if (notice == null)
            {
                return;
            }
            
            MessageBox.Show(this.MainWindow, notice.ToString(), "Message", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        #region Debug Info
        public string DebugInfo
        {
            get { 
                return "So long and thanks for all the fish"; 
            }
        }
        #endregion

        #region Remote Server

        /// <summary>
        /// The remote server object is created once and reused. On later calls it is stopped before
        /// being started again.
        /// </summary>
        public void RemoteServerStart()
        {
            if (this.RemoteServer == null)
            {
                this.RemoteServer = new PhotoMillRemoteServer(this, this.EventLogWriter);
            } else {
                this.RemoteServerStop();
            }
            this.RemoteServer.Start();
        }

        public void RemoteServerStop()
        {
            if (this.RemoteServer != null)
            {
                this.RemoteServer.Stop();
            }
        }

        #endregion

        #region Exception Handling
        public void OnCriticalException(Exception ex, string exceptionModuleLabel)
        {
            this.LogCriticalException(ex);
            this.DisplayCriticalException(ex, exceptionModuleLabel);
            // Logging comes first, then a blocking message box, then Invoke runs the shutdown
            // synchronously on the dispatcher thread with exit code -1.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (ParameterizedThreadStart)DoShutdownOnError, ex);
        }

        public void OnWarningException(Exception ex, string exceptionModuleLabel)
        {
            // Warnings are only logged; nothing is shown and the application keeps running.
            this.LogWarningException(ex);
        }

        protected void DoShutdownOnError(object errorDetail)
        {
            this.Shutdown(-1);
        }

        protected bool DisplayCriticalException(Exception ex, string exceptionModuleLabel)
        {
            var message = String.Format("A critical error has occured in module \"{0}\" and PhotoMill will now shut down.\r\n\r\nDetails of the error are:\r\nSource: {1}\r\n\r\nDescription: {2}",
                exceptionModuleLabel, ex.Source, ex.Message);
            MessageBox.Show(message, "Critical Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return true;
        }

        protected bool LogCriticalException(Exception ex)
        {
            // Returns false both when there is no log writer and when LogException reports false.
            // The critical and warning loggers differ only in the second argument they pass.
            if ((this.EventLogWriter != null) && (this.EventLogWriter.LogException(ex, false, null)))
            {
                return true;
            }
            return false;
        }

        protected bool LogWarningException(Exception ex)
        {
            if ((this.EventLogWriter != null) && (this.EventLogWriter.LogException(ex, true, null)))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
