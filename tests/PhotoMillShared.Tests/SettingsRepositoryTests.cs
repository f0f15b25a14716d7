/*
 * Tests that products and delivery settings saved to a data folder are found again by a fresh
 * ApplicationSettings, by name and by id, with their own concrete types. It also tests that a
 * group product's products serialize with DataContractSerializer, and that a lookup of something
 * never saved fails. Each test works in its own DataFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Priveria.PhotoMill.Model.Delivery;
using Priveria.PhotoMill.Model.Products;
using Xunit;

namespace PhotoMillShared.Tests
{
    public class SettingsRepositoryTests
    {
        [Fact]
        public void AProductAndADeliverySettingAreFoundAgainAfterARestart()
        {
            using (var data = new DataFolder())
            {
                // Both are saved before Reopen, so the lookups below read them from disk.
                var delivery = new UsbMediaDeliverySettings(data.Settings) { Name = "GBR-USB-L1", Notes = "USB delivery" };
                delivery.Save();
                new ImageProduct(data.Settings) { Name = "GBR-PHOTO1", Label = "1 Photo", Price = 25m, MinimumImages = 1, MaximumImages = 1 }.Save();

                var settings = data.Reopen();
                var product = settings.Products["GBR-PHOTO1"];
                var foundDelivery = settings.DeliverySettings[delivery.Id];

                // Reloaded settings keep their concrete types, not only their base types.
                Assert.IsType<ImageProduct>(product);
                Assert.Equal(25m, product.Price);
                // The lookups by name and by id must return the same cached instance.
                Assert.Same(product, settings.Products[product.Id]);
                Assert.IsType<UsbMediaDeliverySettings>(foundDelivery);
                Assert.Equal("USB delivery", foundDelivery.Notes);
            }
        }

        [Fact]
        public void AGroupProductTakesProductsThatSerializeAsACollection()
        {
            using (var data = new DataFolder())
            {
                var group = new GroupProduct(data.Settings) { Name = "GBR-EXTRAS", Label = "Extras" };
                group.Products.Add(new ImageProduct(data.Settings) { Name = "GBR-PHOTO1", Label = "1 Photo", Price = 25m });

                using (var stream = new MemoryStream())
                {
                    // The test looks only for the product's name in the XML, so it checks that the
                    // collection serializes with its item, not the shape of the output.
                    new DataContractSerializer(typeof(ProductCollection)).WriteObject(stream, group.Products);
                    Assert.Contains("GBR-PHOTO1", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
                }
            }
        }

        [Fact]
        public void AnUnknownProductOrDeliverySettingIsNotFound()
        {
            using (var data = new DataFolder())
            {
                // No packages are written here, so even the name a new event needs is unknown. The
                // indexer throws, while TryGetValue returns false.
                Assert.Throws<KeyNotFoundException>(() => data.Settings.Products["GBR-PHOTO1"]);
                DeliverySettings found;
                Assert.False(data.Settings.DeliverySettings.TryGetValue(Guid.NewGuid(), out found));
            }
        }
    }
}
