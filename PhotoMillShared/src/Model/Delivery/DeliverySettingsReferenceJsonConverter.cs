/*
 * Writes a DeliverySettings reference as its Id string. On reading, it resolves that id against
 * the DeliverySettings library of the ApplicationSettings passed as the serializer's streaming
 * context.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Priveria.PhotoMill.Model.Delivery
{
  public class DeliverySettingsReferenceJsonConverter : JsonConverter
  {
    /// <summary>
    /// Accepts any type. DeliveryProduct attaches it to its DeliverySettings property.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return true;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var deliverySettingsValue = value as DeliverySettings;
      // A null value, or any object that is not a DeliverySettings, is written as JSON null.
      writer.WriteValue(deliverySettingsValue != null ? deliverySettingsValue.Id.ToString() : null);
    }

    public override bool CanRead
    {
      get { return true; }
    }

    /// <summary>
    /// JSON null and an empty string read as null. A token that is not a string, or text that is
    /// not a Guid, throws JsonSerializationException.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.TokenType == JsonToken.Null)
        return null;
      if (reader.TokenType != JsonToken.String)
        throw new JsonSerializationException("DeliverySettings references must be serialised into a string containing the station ID");
      var id = reader.Value.ToString();
      if(string.IsNullOrEmpty(id))
      {
        return null;
      }
      Guid productId;
      if (!Guid.TryParse(id, out productId))
        throw new JsonSerializationException("DeliverySettings references must be serialised into a string containing the station ID");
      if(Guid.Empty == productId)
      {
        return null;
      }

      // The caller must create the serializer with a StreamingContext whose Context is the
      // ApplicationSettings. If it is missing, or the id is not in its DeliverySettings library,
      // JsonReaderException is thrown.
      var appSettings = serializer.Context.Context as ApplicationSettings;

      if (appSettings == null)
        throw new JsonReaderException("Cannot deserialize DeliverySettings references without a context that contains PhotoMill ApplicationSettings as additional information");

      if (!appSettings.DeliverySettings.Contains(productId))
        throw new JsonReaderException(string.Format("Delivery Settings Profile ID \"{0}\" was not found in the saved Delivery Settings library", productId));

      return appSettings.DeliverySettings[productId];
    }
  }
}
