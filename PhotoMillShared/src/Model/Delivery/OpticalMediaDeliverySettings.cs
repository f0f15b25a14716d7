/*
 * Optical media delivery settings with no members of their own; the private constructor serves
 * JSON deserialization and the public one takes application settings.
 */
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Delivery {
  public class OpticalMediaDeliverySettings : MediaDeliverySettings {
    [JsonConstructor]
    private OpticalMediaDeliverySettings() { }

    public OpticalMediaDeliverySettings(ApplicationSettings applicationSettings) : base(applicationSettings) { } 
  }
}
