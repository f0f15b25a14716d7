/*
 * Pricing models, written to JSON as member names such as FixedPrice rather than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Priveria.PhotoMill.Model.Products
{
  [System.Serializable]
  [JsonConverter(typeof(StringEnumConverter))]
  public enum ProductPricingModel
  {
    NONE = 0,
    PricePerImage = 1,
    FixedPrice = 2,
    CalculatedPrice = 3
  }
}
