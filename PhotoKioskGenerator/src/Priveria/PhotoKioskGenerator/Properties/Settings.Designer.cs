namespace Priveria.PhotoKioskGenerator.Properties {
    using Priveria.PhotoMill.Model;
    using System;
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// A single shared instance, wrapped by Synchronized so that reads and writes through
        /// Default can be made from more than one thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public Settings() {
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"C:\Users\Public\Documents\PhotoMill Files")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string DataDirectoryBase {
            get {
                return ((string)(this["DataDirectoryBase"]));
            }
        }

        public string GalleryTemplatesDirectory {
            get {
                // This sits beside the executable, not under DataDirectoryBase, and is never
                // created here.
                return global::System.IO.Path.Combine(ApplicationDirectory, "Templates");
            }
        }

        public string CollectionsDirectory {
            get {
                return DoGetDataDirectoryPath("Collections");
            }
        }

        public string EventsDirectory {
            get {
                return DoGetDataDirectoryPath("Events");
            }
        }

        public string ProductSettingsDirectory {
            get {
                return DoGetDataDirectoryPath(@"Settings\Products");
            }
        }

        public string DeliverySettingsDirectory {
            get {
                return DoGetDataDirectoryPath(@"Settings\Delivery");
            }
        }

        public string ApplicationDirectory {
            get {
                return global::System.IO.Path.GetDirectoryName(global::System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        public string CollectionTemplatesDirectory {
            get {
                // Unlike the data folders, this path is only combined; the folder is not created
                // if missing.
                return global::System.IO.Path.Combine(DataDirectoryBase, "Templates", "CollectionTemplates");
            }
        }

        /// <summary>
        /// Reading the four data-folder properties creates Collections, Events, Settings\Products
        /// and Settings\Delivery under DataDirectoryBase if they are missing, so this call writes
        /// to disk.
        /// </summary>
        public ApplicationSettings GetApplicationSettings() {
            return new ApplicationSettings() {
                DataDirectoryBase = DataDirectoryBase,
                CollectionsDirectory = CollectionsDirectory,
                EventsDirectory = EventsDirectory,
                ProductSettingsDirectory = ProductSettingsDirectory,
                DeliverySettingsDirectory = DeliverySettingsDirectory,
                ApplicationDirectory = ApplicationDirectory,
                GalleryTemplatesDirectory = GalleryTemplatesDirectory,
                CollectionTemplatesDirectory = CollectionTemplatesDirectory
            };
        }

        /// <summary>
        /// With the defaults, a missing folder is created and the path is returned. The initializer
        /// runs only right after a fresh creation, never for an existing folder. With autoCreate
        /// false, a missing folder throws instead.
        /// </summary>
        private string DoGetDataDirectoryPath(string subdirectory, bool autoCreate = true, Action<string> directoryInitializer = null) {
            string path = global::System.IO.Path.Combine(DataDirectoryBase, subdirectory);
            if (!global::System.IO.Directory.Exists(path)) {
                if (autoCreate) {
                    global::System.IO.Directory.CreateDirectory(path);
                    if (directoryInitializer != null) {
                        directoryInitializer(path);
                    }
                } else {
                    throw new global::System.IO.DirectoryNotFoundException(string.Format("{0} folder does not exist. Please ensure this folder exists within the PhotoMill data folder", subdirectory));
                }
            }
            return path;
        }
    }
}
