/*
 * Add-on product tied to a delivery settings profile, with minimum and maximum quantities; in JSON
 * the profile is stored as its id.
 */
using System;
using Newtonsoft.Json;
using Priveria.PhotoMill.Model.Delivery;

namespace Priveria.PhotoMill.Model.Products
{
  public sealed class DeliveryProduct : Product
  {
    [JsonConstructor]
    private DeliveryProduct() { }

    public DeliveryProduct(ApplicationSettings applicationSettings) : base(applicationSettings) { }

    /// <summary>
    /// Fixed to AddOn for every delivery product.
    /// </summary>
    public override ProductType Type
    {
      get { return ProductType.AddOn; }
    }

    [System.Runtime.Serialization.DataMember]
    public int MinimumQuantity { get; set; }

    [System.Runtime.Serialization.DataMember]
    public int MaximumQuantity { get; set; }

    /// <summary>
    /// Resolved on load from the application settings library, so deserializing this property needs
    /// ApplicationSettings in the serializer's context.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [JsonConverter(typeof(DeliverySettingsReferenceJsonConverter))]
    public global::Priveria.PhotoMill.Model.Delivery.DeliverySettings DeliverySettings { get; set; }
  }
}
