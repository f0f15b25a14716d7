/*
 * Writes an ImageCollection as its name alone and, on reading, resolves that name back to the
 * existing collection through the ApplicationSettings carried in the serializer's streaming
 * context. JSON therefore holds references to collections rather than copies of them.
 */
using System;
using Priveria.Extensions.System;
using Priveria.Extensions.System.Exceptions;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.ImageCollections
{
	public class ImageCollectionReferenceJsonConverter : JsonConverter
	{
		#region Overrides of JsonConverter

		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var collection = value as ImageCollection;

			writer.WriteValue(collection == null ? null : collection.Name);
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			if (reader.TokenType != JsonToken.String)
				throw new JsonSerializationException("ImageCollection references must be serialised into a string containing the collection name");

			// Load in PersistentModelObject sets this context; a serializer without
			// ApplicationSettings in its context cannot resolve names and throws here.
			var context = serializer.Context.Context as ApplicationSettings;

			if (context == null)
				throw new JsonReaderException("Cannot deserialize ImageCollection references without a context that contains PhotoMill ApplicationSettings as additional information");

			var name = reader.Value.ToString();
			// An empty name is read like a JSON null, as no collection.
			if (string.IsNullOrEmpty(name))
				return null;

			ImageCollection collection;
			// A name that is not in ApplicationSettings.ImageCollections is reported to the user
			// as an exception rather than becoming null.
			if (! context.ImageCollections.TryGetValue(name, out collection))
				throw new UserException(string.Format("Image Collection \"{0}\" could not be found. Has it been deleted?", name), "", "Image Collection Not Found");

			return collection;
		}

		#endregion
	}
}
