/*
 * Models an event as a persistent object that owns its linked image collections, a default
 * collection chosen among them, a lazily loaded order list and a fixed set of available products.
 * Only summary data is serialized with the event; orders live in their own file and are loaded the
 * first time Orders is read, which raises the load detail to Full. Saving and archiving cascade
 * from the event to each linked collection and to the orders, and the event's name, made
 * filename-safe, fixes its directory under the events directory.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.Orders;
using Priveria.PhotoMill.Model.Products;
using Priveria.Extensions.System.IO;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.ImageCollections
{
    [DataContract]
    public sealed class Event : PersistentModelObject<Event>
    {
        #region Class Member Variables

        private String _label;
        /// <summary>
        /// Stays null until the load detail is raised to Full, which happens on the first read of
        /// Orders.
        /// </summary>
        private EventOrderCollection _orders;

        #endregion Class Member Variables

        #region Constructors

        [JsonConstructor]
        private Event() { }

        /// <summary>
        /// The base constructor runs first, so ApplicationSettings is already set when the products
        /// are looked up below.
        /// </summary>
        public Event(ApplicationSettings applicationSettings)
            : base(applicationSettings)
        {
            ImageCollections = new EventImageCollections();

            ProductsAvailable = new ProductCollection();
            // Adds the seven products found under these keys in ApplicationSettings.Products, in
            // this order.
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO1"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO2"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO3"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO4"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO5"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTO6"]);
            ProductsAvailable.Add(ApplicationSettings.Products["GBR-PHOTOX"]);
        }

        #endregion

        #region Class Properties

        [DataMember]
        public String Label
        {
            get { return _label; }
            set { _label = value; }
        }

        [DataMember]
        public EventImageCollections ImageCollections 
        { 
            get; 
            private set; 
        }

        /// <summary>
        /// The id is what gets stored; DefaultImageCollection is derived from it on each read.
        /// </summary>
        [DataMember]
        public Guid DefaultImageCollectionId { get; set; }

        [JsonIgnore]
        public EventImageCollection DefaultImageCollection 
        {
            get
            {
                // A non-empty id that is not in ImageCollections makes the KeyedCollection indexer
                // throw KeyNotFoundException; EnsureDefaultCollection repairs that case before
                // reading.
                if (DefaultImageCollectionId != Guid.Empty)
                    return ImageCollections[DefaultImageCollectionId];
                else
                    return null;
            }
            set
            {
                // Assigning null stores Guid.Empty, which EnsureDefaultCollection then treats as
                // having no default.
                DefaultImageCollectionId = value != null ? value.CollectionId : Guid.Empty; 
            }
        }

        [JsonIgnore]
        public EventOrderCollection Orders
        {
            get 
            {
                // Raising the detail to Full is what triggers OnLoadDetailChanging below to load
                // or create _orders before it is returned.
                if (LoadDetail != PersistentObjectLoadDetail.Full)
                    LoadDetail = PersistentObjectLoadDetail.Full;
                return _orders; 
            }
            set
            {
                _orders = value;
            }
        }

        [DataMember]
        [JsonProperty(ItemConverterType = typeof(ProductReferenceJsonConverter))]
        public ProductCollection ProductsAvailable { get; private set; }

        #endregion Class Properties

        #region Overridden methods

        protected override PersistentObjectLoadDetail SerializedLoadDetail
        {
            // Events are serialized at summary detail, which is why Orders is JsonIgnore and kept
            // in a separate order file.
            get { return PersistentObjectLoadDetail.Summary; }
        }


        protected override void OnLoadDetailChanging(PersistentObjectLoadDetail previousDetail, PersistentObjectLoadDetail newDetail, ref bool cancel)
        {
            // Only a change to Full loads orders; cancel is left untouched, so the change always
            // proceeds.
            if (newDetail == PersistentObjectLoadDetail.Full)
                DoInitializeOrders();
        }

        /// <summary>
        /// OnNameChanging PhotoMill cleans Event names to make safe for file system save
        /// </summary>
        protected override void OnNameChanging(String name, ref String value)
        {
            // The name becomes a directory name in DoGetRepositoryDirectory, so characters invalid
            // in filenames are replaced with '_' after the base handling.
            base.OnNameChanging(name, ref value);
            // Ensure that named paths are safe, where possible
            value = value.ToValidFilename('_');
        }

        protected override String[] DoGetValidationPropertyNames()
        {
            // Events define no validation rules; the three overrides report no properties and no
            // errors.
            return new String[0];
        }

        protected override UserMessage DoGetValidationObjectError()
        {
            return null;
        }

        protected override UserMessage DoGetValidationPropertyError(String propertyName)
        {
            return null;
        }

        protected override void OnSaving(String path, ref bool cancel)
        {
            base.OnSaving(path, ref cancel);
            // A cancel from the base stops the cascade, so neither collections nor orders are
            // saved.
            if (cancel)
                return;

            // Save the image collections and orders along with the event
            foreach (EventImageCollection eventCollection in ImageCollections)
            {
                // Links whose collection cannot be resolved are skipped rather than saved.
                if (eventCollection.Collection != null)
                    eventCollection.Collection.Save();
            }
            // Reading Orders here forces a Full load, so saving an event loads its orders if they
            // were not loaded yet.
            Orders.Save();
        }

        #endregion

        #region Class Methods

        #region Image Collection Application Methods

        /// <summary>
        /// Apply the default template to the order and create a new order image collection; Returns true
        /// if collection was successfully applied
        /// </summary>
        public bool ApplyDefaultTemplate()
        {
            // Returns false without changing anything when no default template is available.
            ImageCollection defaultTemplateCollection;
            if (!ImageCollection.TryGetDefaultCollectionTemplate(ApplicationSettings, out defaultTemplateCollection))
                return false;
            ApplyTemplate(defaultTemplateCollection);
            return true;
        }

        public void ApplyTemplate(ImageCollection template)
        {
            // A null template is rejected before any default collection gets created.
            if (template == null) throw new ArgumentNullException();
            
            // Ensures the presence of the default collection, based on the prefix criterion, creates an implicit default collection if necessary
            EventImageCollection defaultEventCollection = EnsureDefaultCollection();
            // Throw some nice exception- this shouldn't happen
            if (defaultEventCollection == null)
                throw new Exception("Internal Error: Unable to create or select a default collection for the event");

            // The template goes to the linked ImageCollection, not to the EventImageCollection
            // wrapper.
            ImageCollection defaultCollection = defaultEventCollection.Collection;

            // Throw some nice exception- this shouldn't happen
            if (defaultCollection == null)
                throw new Exception("Internal Error: Unable to get default image collection for the event");
           
            defaultCollection.ApplyTemplate(template);
        }

        /// <summary>
        /// If the stored id is empty or points to a link that is no longer present, the best
        /// existing writable collection is chosen; if none qualifies, the setter stores Guid.Empty
        /// and a new collection is created, which also sets itself as default.
        /// </summary>
        public EventImageCollection EnsureDefaultCollection()
        {
            if (DefaultImageCollectionId == Guid.Empty || !ImageCollections.Contains(DefaultImageCollectionId))
            {
                DefaultImageCollection = GetCalculatedDefaultCollection();
                if (DefaultImageCollectionId == Guid.Empty)
                    // This was left as null, so create a default
                    CreateCalculatedDefaultCollection();
            }

            return DefaultImageCollection;
        }

        #endregion Image Collection Application Methods

        #region Event Default Image Collection

        /// <summary>
        /// Create and return a new image collection that reflects event name and details
        /// </summary>
        public EventImageCollection CreateCalculatedDefaultCollection()
        {
            // The new collection takes the event's Name and Label, so it shares the event's
            // filename-safe name.
            ImageCollection collection = new ImageCollection(ApplicationSettings);
            collection.Name = Name;
            collection.Title = Label;
            collection.ApplyDefaultTemplate();

            EventImageCollection eventCollection = new EventImageCollection(collection);
            eventCollection.IsReadOnlyCollection = false;
            // An empty prefix ranks this link first in GetCalculatedDefaultCollection on later
            // calls.
            eventCollection.ImageNumberPrefix = ""; // No image prefix restriction
            ImageCollections.Add(eventCollection);
            DefaultImageCollection = eventCollection;

            return eventCollection;
        }

        public EventImageCollection GetCalculatedDefaultCollection()
        {
            // Picks the first writable link with an empty prefix, else the first writable one with
            // a prefix, else null; e.g. [read-only A, writable B with prefix "X", writable C with
            // prefix ""] gives C, and without C gives B.
            EventImageCollection firstWritableAllNumbers = null;
            EventImageCollection firstWritable = null;

            foreach (EventImageCollection eventCollection in ImageCollections)
            {
                if (!eventCollection.IsReadOnlyCollection)
                {
                    if (String.IsNullOrEmpty(eventCollection.ImageNumberPrefix))
                    {
                        firstWritableAllNumbers = eventCollection;
                        break;
                    }
                    // Cache this if we don't find a writable without a prefix
                    else if (firstWritable == null) 
                        firstWritable = eventCollection;
                }
            }

            return firstWritableAllNumbers != null ? firstWritableAllNumbers : firstWritable;
        }

        #endregion Event Default Image Collection

        #endregion

        #region Persistence

        #region Constants

        /// <summary>
        /// Event files use this extension, and FileMask is derived from it as "*.pmevent".
        /// </summary>
        public static readonly String FileExtension = "pmevent";
        public static readonly String FileMask = "*." + FileExtension;

        #endregion

        protected override String DoGetFileExtension()
        {
            return FileExtension;
        }

        protected override String DoGetRepositoryDirectory()
        {
            // The event's directory is its sanitized Name under
            // ApplicationSettings.EventsDirectory, so renaming the event changes where it is
            // stored.
            return Path.Combine(ApplicationSettings.EventsDirectory, Name);
        }

        /// <summary>
        /// The event content directory: Note that image collections always need to be accessed through their 
        /// parent collection, so this shared directory is exposed to client applications where
        /// it's useful to have read access to the directory
        /// </summary>
        public String ContentDirectory
        {
            get { return DoGetRepositoryDirectory(); }
        }

        protected override void DoArchive(ArchiveContext context)
        {
            // Ensure parent directory exists
            EnsureArchiveDirectory(context);

            // Archive repository object root file
            String archiveFilePath = DoGetArchiveFilePath(context);
            // Copies the event file over any existing archive copy (overwrite true).
            File.Copy(DoGetFilePath(), archiveFilePath, true);

            // Archive collection and associated children
            Orders.Archive(context);
            // Orders are archived first, which loads them if needed; unresolvable collection links
            // are skipped.
            foreach (EventImageCollection collection in ImageCollections)
            {
                if (collection.Collection != null)
                    collection.Collection.Archive(context);
            }
        }

        protected override String DoGetArchiveDirectory(ArchiveContext context)
        {
            // Takes the repository directory's path relative to DataDirectoryBase and re-roots it
            // under the archive base, so the archive mirrors the data directory layout.
            String relativeDirectory = ApplicationSettings.DataDirectoryBase.GetRelativePathTo(DoGetRepositoryDirectory());
            return Path.Combine(context.ArchiveDirectoryBase, relativeDirectory);
        }

        private void DoInitializeOrders()
        {
            // The order file location is derived from this event.
            String orderFilePath = EventOrderCollection.GetFilePath(this);
            if (!File.Exists(orderFilePath))
            {
                // A missing file gives an empty order list; it is saved at once only for an event
                // that already exists, while a new event's orders are written by OnSaving.
                _orders = new EventOrderCollection(this);
                if (!IsNew)
                    _orders.Save();
            }
            else
                _orders = PersistentModelObject<EventOrderCollection>.Load(ApplicationSettings, orderFilePath); 
        }

        #endregion Persistence
    }
}
