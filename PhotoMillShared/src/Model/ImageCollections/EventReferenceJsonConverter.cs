using System;
using Newtonsoft.Json;
using Priveria.Extensions.System.Exceptions;

namespace Priveria.PhotoMill.Model.ImageCollections
{
	/// <summary>Converter class to allow serialization of references to Event that resolves them to the actual object on deserialize.</summary>
	public class EventReferenceJsonConverter : JsonConverter
	{
		/// <summary>Determines whether this instance can convert the specified object type.</summary>
		/// <param name="objectType">Type of the object.</param>
		/// <returns><c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.</returns>
		public override bool CanConvert( Type objectType )
		{
			return true;
		}
		
		/// <summary>Writes the JSON representation of the object.</summary>
		/// <param name="writer">The <see cref="JsonWriter" /> to write to.</param>
		/// <param name="value">The value.</param>
		/// <param name="serializer">The calling serializer.</param>
		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			Event eventValue = value as Event;
			// Only the event name is written; reading it back depends on that name still being a
			// key in ApplicationSettings.Events.
			writer.WriteValue( eventValue != null ? eventValue.Name : null );
		}
		
		/// <summary>Gets a value indicating whether this <see cref="JsonConverter" /> can read JSON.</summary>
		/// <value><c>true</c> if this <see cref="JsonConverter" /> can read JSON; otherwise, <c>false</c>.</value>
		public override bool CanRead { get { return true; } }

		/// <summary>Reads the JSON representation of the object.</summary>
		/// <param name="reader">The <see cref="JsonReader" /> to read from.</param>
		/// <param name="objectType">Type of the object.</param>
		/// <param name="existingValue">The existing value of object being read.</param>
		/// <param name="serializer">The calling serializer.</param>
		/// <returns>The object value.</returns>
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
		{
			if ( reader.TokenType == JsonToken.Null )
				return null;
			if ( reader.TokenType != JsonToken.String )
				throw new JsonSerializationException( "Event references must be serialised into a string containing the collection name" );
			// The Event is looked up by name in the ApplicationSettings passed as the serializer's
			// streaming context, so that setting is required before deserializing.
			ApplicationSettings applicationSettings = serializer.Context.Context as ApplicationSettings;
			if ( applicationSettings == null ) throw new JsonReaderException( "Cannot deserialize Event references without a context that contains PhotoMill ApplicationSettings as additional information" );

			// An empty name is treated the same as a JSON null.
			string evtIdent = reader.Value.ToString();
			if ( string.IsNullOrEmpty( evtIdent ) )
				return null;
			Event evt;
			// An unknown name is reported as a user-facing error instead of producing a detached
			// Event.
			if ( !applicationSettings.Events.TryGetValue( evtIdent, out evt ) )
				throw new UserException( string.Format( "Event \"{0}\" could not be found. Has it been deleted?", evtIdent ), "", "Event Not Found", false, false );
			return evt;
		}
	}
}
