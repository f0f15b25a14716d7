/*
 * References one image inside an event's image collection by the collection's Guid, the image name
 * and the image code. The EventImageCollection object is marked JsonIgnore, so only
 * EventImageCollectionId is persisted. OrderItemImageCollection indexes these references by Id.
 */
using System;
using System.Collections.ObjectModel;

namespace Priveria.PhotoMill.Model.Orders
{
    using System;
    using System.Runtime.Serialization;

    using Newtonsoft.Json;

    using Priveria.PhotoMill.Communication;
    using Priveria.PhotoMill.Model.ImageCollections;

    [DataContract(IsReference=true)]
    public class OrderItemImage : SerializableModelObject
    {
        private EventImageCollection _eventImageCollection;

        [JsonConstructor]
        protected OrderItemImage()
        {
        }

        protected OrderItemImage(ApplicationSettings applicationSettings)
            : base(applicationSettings)
        {
        }

        [DataMember]
        public Guid EventImageCollectionId
        {
            get;
            set;
        }

        [JsonConverter(typeof(EventReferenceJsonConverter))]
        [JsonIgnore]
        public EventImageCollection EventImageCollection
        {
            get
            {
                return _eventImageCollection;
            }
            set
            {
                _eventImageCollection = value;
            }
        }

        [DataMember]
        public string ImageName
        {
            get;
            set;
        }

        [DataMember]
        public string ImageCode
        {
            get;
            set;
        }

        /// <summary>
        /// Example: a collection named "Party" and image "A1" give "Party/A1". With the collection
        /// unset and the persisted id G, the key is "G/A1".
        /// </summary>
        [JsonIgnore]
        public string Id
        {
            get
            {
                // The collection relies on this as its key. After deserialisation
                // EventImageCollection is unset, so the persisted EventImageCollectionId stands in.
                return (EventImageCollection != null ? EventImageCollection.Collection.Name : EventImageCollectionId.ToString()) + @"/" + ImageName;
            }
        }

        protected override string[] DoGetValidationPropertyNames()
        {
            return new string[0];
        }

        protected override UserMessage DoGetValidationObjectError()
        {
            return null;
        }

        protected override UserMessage DoGetValidationPropertyError(string propertyName)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Adding two images with the same Id throws. Id is read when an image is added, so changing
    /// EventImageCollection or ImageName afterwards does not change the key it is found under.
    /// </summary>
    public class OrderItemImageCollection : KeyedCollection<string, OrderItemImage>
    {
        protected override string GetKeyForItem(OrderItemImage item)
        {
            return item.Id;
        }
    }
}
