/*
 * Products saved as "pmproduct" JSON files in the product settings directory, with three subtypes
 * listed as known types. Archiving copies the file under the archive root, mirroring its place
 * below the data directory, and no validation errors are reported. ImageProduct is the primary
 * product type and carries option groups; ProductCollection indexes products by Id.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using Priveria.Extensions.System.IO;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Products
{
	[DataContract]
	[KnownType(typeof (DeliveryProduct))]
	[KnownType(typeof(GroupProduct))]
	[KnownType(typeof(ImageProduct))]
	public abstract class Product : PersistentModelObject<Product>
	{
		public static readonly string FileExtension = "pmproduct";
		public static readonly string FileMask = "*." + FileExtension;

		/// <summary>
		/// Each concrete product states its kind; ImageProduct reports Primary.
		/// </summary>
		public abstract ProductType Type { get; }

		#region Constructors

		[JsonConstructor]
		protected Product()
		{
		}

		protected Product(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		#endregion

		#region Public Properties

		[DataMember]
		public string Label { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public decimal Price { get; set; }

		[DataMember]
		public ProductPricingModel PricingModel { get; set; }

		[DataMember]
		public int MinimumImages { get; set; }

		[DataMember]
		public int MaximumImages { get; set; }

		#endregion

		protected override string DoGetFileExtension()
		{
			return FileExtension;
		}

		protected override string DoGetRepositoryDirectory()
		{
			return ApplicationSettings.ProductSettingsDirectory;
		}

		#region Overrides of ModelObject

		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[0];
		}

		protected override Communication.UserMessage DoGetValidationObjectError()
		{
			return null;
		}

		protected override Communication.UserMessage DoGetValidationPropertyError(string propertyName)
		{
			return null;
		}

		/// <summary>
		/// The archive directory is ensured first; an already archived copy is overwritten.
		/// </summary>
		protected override void DoArchive(ArchiveContext context)
		{
			EnsureArchiveDirectory(context);

			string targetPath = DoGetArchiveFilePath(context);
			
			// Save the file to its new location
			File.Copy(DoGetFilePath(), targetPath, true);
		}

		/// <summary>
		/// The archive root gets the repository's path relative to the data directory base
		/// appended, matching the layout on disk.
		/// </summary>
		protected override string DoGetArchiveDirectory(ArchiveContext context)
		{
			var relativeProductRepositoryDirectory = ApplicationSettings.DataDirectoryBase.GetRelativePathTo(DoGetRepositoryDirectory());
			var targetDirectory = Path.Combine(context.ArchiveDirectoryBase, relativeProductRepositoryDirectory);
			return targetDirectory;
		}

		#endregion
	}

	public sealed class ImageProduct : Product
	{
		/// <summary>
		/// Used by deserialization, which leaves Options to be filled from the JSON; only the
		/// public constructor creates an empty collection.
		/// </summary>
		[JsonConstructor]
		private ImageProduct()
		{
			
		}

		public ImageProduct(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
			Options = new ProductOptionGroupCollection();
		}

		public override ProductType Type
		{
			get { return ProductType.Primary; }
		}

		/// <summary>
		/// Auto type names on this property let option groups of derived types keep their runtime
		/// type through a save and load.
		/// </summary>
		[JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
		[DataMember]
		public ProductOptionGroupCollection Options { get; private set; }
	}

	/// <summary>
	/// Keyed by Id; as with any KeyedCollection, adding a second product with the same Id throws
	/// ArgumentException.
	/// </summary>
	[CollectionDataContract]
	public sealed class ProductCollection : KeyedCollection<Guid, Product>
	{
		protected override Guid GetKeyForItem(Product item)
		{
			return item.Id;
		}
	}
}
