/*
 * Media delivery settings for USB media, adding nothing to the base class beyond its two
 * constructors.
 */
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Delivery
{
	public sealed class UsbMediaDeliverySettings : MediaDeliverySettings
	{
		[JsonConstructor]
		private UsbMediaDeliverySettings()
		{
		}

		public UsbMediaDeliverySettings(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}
	}
}
