/*
 * Links an event to one image collection, stored as the collection's id plus a name reference that
 * is resolved against ApplicationSettings.ImageCollections when read, and adds a display label, a
 * read-only flag and an image number prefix. EventImageCollections indexes these links by
 * CollectionId so an event can fetch a link by the id it keeps as its default.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.Orders;
using Priveria.PhotoMill.Model.Products;
using Priveria.Extensions.System.IO;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.ImageCollections
{
    public sealed class EventImageCollections : System.Collections.ObjectModel.KeyedCollection<Guid, EventImageCollection>
    {
        /// <summary>
        /// The key is read when an item is added, so changing a stored link's CollectionId
        /// afterwards leaves it under the old key.
        /// </summary>
        protected override Guid GetKeyForItem(EventImageCollection item)
        { return item.CollectionId; }
    }

    [DataContract]
    public sealed class EventImageCollection : SerializableModelObject
    {
        private ImageCollection _collection;
        private Guid _collectionId;

        /// <summary>
        /// Used only by JSON deserialization, which fills the fields through the properties.
        /// </summary>
        [JsonConstructor]
        private EventImageCollection() { }

        /// <summary>
        /// Reads collection.ApplicationSettings before the body runs, so a null collection throws
        /// NullReferenceException.
        /// </summary>
        public EventImageCollection(ImageCollection collection)
            : base(collection.ApplicationSettings)
        {
            Collection = collection;
        }

        [DataMember]
        public String Label { get; set; }

        [JsonIgnore]
        public String LabelEffective
        {
            get 
            {
                // Falls back from the explicit Label to the collection's Name, and to an empty
                // string when the collection cannot be resolved.
                if (!String.IsNullOrEmpty(Label))
                    return Label;
                if (Collection == null)
                    return "";
                return Collection.Name;
            }
        }

        [DataMember]
        public bool IsReadOnlyCollection { get; set; }

        [DataMember]
        public String ImageNumberPrefix { get; set; }

        [DataMember]
        [JsonProperty(Order=100)]
        public Guid CollectionId 
        {
            get
            {
                return _collectionId;
            }
            set
            {    
                _collectionId = value;
            }
        }

        [DataMember]
        [JsonConverter(typeof(ImageCollectionReferenceJsonConverter))]
        [JsonProperty(Order=200)]
        public ImageCollection Collection 
        {
            get 
            {
                // Resolves the collection lazily from the cached object and id through
                // ApplicationSettings.ImageCollections, updating both fields by reference.
                return DoGetPersistentObjectByNameReference<ImageCollection, ImageCollectionRepository>(
                    ref _collection,
                    ref _collectionId,
                    ApplicationSettings.ImageCollections);
            }
            set
            {
                // The message is what the helper is given for a mismatch between the assigned
                // collection and the one already linked.
                DoSetPersistentObjectByNameReference(
                    value,
                    ref _collection,
                    ref _collectionId,
                    ApplicationSettings.ImageCollections,
                    "Image Collection {0} is not the same collection that was previously linked to this event. Have two different collections from two different computers been given the same name?");
            }
        }

        protected override String[] DoGetValidationPropertyNames()
        {
            // Links define no validation rules; all three overrides report nothing.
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
    }
}
