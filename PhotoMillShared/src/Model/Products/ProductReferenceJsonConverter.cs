/*
 * Writes a Product as its Id in GUID string form and reads such a string back as the Product
 * instance already loaded in ApplicationSettings.Products, which it takes from the serializer's
 * streaming context. This keeps stored references pointing at the shared product library rather
 * than at separate copies.
 */
using System;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Products
{
    public class ProductReferenceJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts every type, so it is meant to be attached to specific members, as
            // ProductsAvailable does.
            return true;
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            Product product = value as Product;
            // A value that is not a Product is written as JSON null.
            writer.WriteValue(product != null ? product.Id.ToString() : null);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only null or string tokens are accepted; any other token throws
            // JsonSerializationException.
            if (reader.TokenType == JsonToken.Null)
                return null;
            else if (reader.TokenType != JsonToken.String)
                throw new JsonSerializationException("Product references must be serialised into a string containing the product GUID");

            // Read string and convert to GUID
            String guidString = reader.Value.ToString();
            // An empty string and, below, an empty GUID both read as no product.
            if (String.IsNullOrEmpty(guidString))
                return null;

            Guid productId;
            if (!Guid.TryParse(guidString, out productId))
                throw new JsonSerializationException("Product references must be serialised into a string containing the product GUID");

            if (Guid.Empty == productId)
                return null;
            else
            {
                // The serializer must be created with ApplicationSettings as its streaming
                // context, otherwise reading throws JsonReaderException.
                ApplicationSettings applicationSettings = serializer.Context.Context as ApplicationSettings;
                if (applicationSettings == null)
                    throw new JsonReaderException("Cannot deserialize Product references without a context that contains PhotoMill ApplicationSettings as additional information");

                // Check existence of product in product repository, so that references resolve to the loaded products
                if (!applicationSettings.Products.Contains(productId))
                    throw new JsonReaderException(String.Format("Product ID \"{0}\" was not found in the Products library", productId));

                // An id missing from the library throws above, so any non-null result is always
                // the library's own instance.
                return applicationSettings.Products[productId];
            }      
        }
    }
}
