using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Priveria.PhotoMill.Model
{
    /// <summary>
    /// Placeolder for deserialization of data that is a PersistentModelObject: Needed for proper type-qualifying
    /// of data in non-compact serialization mode, because JSON supports polymorphism for the subclasses PhotoMill uses,
    /// while the base class doesn't
    /// </summary>
    [DataContract]
    public class PersistentObjectStorageContainer<T> where T : class
    {
        [JsonConstructor]
        private PersistentObjectStorageContainer() { }
        public PersistentObjectStorageContainer(PersistentModelObject<T> data) 
        {
            Data = data;
        }

        /// <summary>
        /// TypeNameHandling.Auto writes $type when the runtime subclass differs from the declared
        /// type, so the reader recreates the subclass. Renaming or moving a subclass breaks
        /// existing files.
        /// </summary>
        [DataMember]
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public PersistentModelObject<T> Data { get; set; }
    }
}
