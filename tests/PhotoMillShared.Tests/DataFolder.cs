using System;
using System.IO;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.Products;
using Xunit;

// Mono has crashed natively when two test classes JIT and load assemblies at once; the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoMillShared.Tests
{
    /// <summary>
    /// A fresh data folder laid out as the desktop program lays it out, deleted after the test.
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        public DataFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "photomill-tests-" + Guid.NewGuid().ToString("N"));
            Settings = NewSettings(root);
        }

        public ApplicationSettings Settings { get; private set; }

        /// <summary>
        /// Settings over the same folder with nothing cached, as after a restart.
        /// </summary>
        public ApplicationSettings Reopen()
        {
            return NewSettings(Settings.DataDirectoryBase);
        }

        /// <summary>
        /// The seven packages that a new event offers, as the desktop program writes them at first start.
        /// </summary>
        public void WritePackages()
        {
            foreach (var name in new[] { "GBR-PHOTO1", "GBR-PHOTO2", "GBR-PHOTO3", "GBR-PHOTO4", "GBR-PHOTO5", "GBR-PHOTO6", "GBR-PHOTOX" })
                new ImageProduct(Settings) { Name = name, Label = name, PricingModel = ProductPricingModel.FixedPrice, Price = 25m }.Save();
        }

        private static ApplicationSettings NewSettings(string root)
        {
            var settings = new ApplicationSettings
            {
                DataDirectoryBase = root,
                CollectionsDirectory = Path.Combine(root, "Collections"),
                EventsDirectory = Path.Combine(root, "Events"),
                ProductSettingsDirectory = Path.Combine(root, "Settings", "Products"),
                DeliverySettingsDirectory = Path.Combine(root, "Settings", "Delivery"),
                CollectionTemplatesDirectory = Path.Combine(root, "Templates", "CollectionTemplates")
            };
            foreach (var directory in new[] { settings.CollectionsDirectory, settings.EventsDirectory, settings.ProductSettingsDirectory, settings.DeliverySettingsDirectory })
                Directory.CreateDirectory(directory);
            return settings;
        }

        public void Dispose()
        {
            Directory.Delete(Settings.DataDirectoryBase, true);
        }
    }
}
