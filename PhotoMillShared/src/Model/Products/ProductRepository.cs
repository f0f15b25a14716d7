/*
 * Points the Guid-keyed base repository at the directory and extension Product itself saves with,
 * so saved products are the files it enumerates.
 */
namespace Priveria.PhotoMill.Model.Products
{
	public sealed class ProductRepository : PersistentModelObjectByIdRepository<Product, ProductRepository>
	{
		public ProductRepository(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		protected override string DoGetRepositoryDirectory()
		{
			return ApplicationSettings.ProductSettingsDirectory;
		}

		protected override string DoGetItemFileExtension()
		{
			return Product.FileExtension;
		}
	}
}
