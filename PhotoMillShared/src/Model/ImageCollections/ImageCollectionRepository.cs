/*
 * Repository of image collections under CollectionsDirectory, one subdirectory per collection,
 * keyed by base-relative paths.
 */
namespace Priveria.PhotoMill.Model.ImageCollections
{
	public class ImageCollectionRepository : 
		PersistentModelObjectByNameRepository<ImageCollection, ImageCollectionRepository>
	{
		public ImageCollectionRepository(ApplicationSettings applicationSettings) : base(applicationSettings)
		{
		}

		public override bool IsOrganizedBySubdirectory { get { return true; } }

		protected override string DoGetRepositoryDirectory()
		{
			return ApplicationSettings.CollectionsDirectory;
		}

		protected override string DoGetItemFileExtension()
		{
			return ImageCollection.FileExtension;
		}

		/// <summary>
		/// Get a base path relative key for this collection.
		/// </summary>
		protected override bool DoTryGetItemKey(string filePath, out string key)
		{
			// The base lookup runs first and a path it rejects yields false; otherwise
			// ImageCollection.GetBasePathRelative rewrites the key it produced.
			var result = base.DoTryGetItemKey(filePath, out key);
			if (!result) return false;

			// make relative base path from base directory
			key = ImageCollection.GetBasePathRelative(key);
			return true;
		}


		public ImageCollection Load(string filePath, bool loadContent=false, bool registerItem=false)
		{
			// A file that cannot be loaded returns null without being registered. loadContent
			// marks the item for full detail, and registerItem adds it to the repository as a
			// success.
			var item = DoLoadItem(filePath);
			if (item == null) return item;
			if (loadContent) item.LoadDetail = PersistentObjectLoadDetail.Full;
			if (registerItem)
			{
				var success = true;
				RegisterItem(item, success);
			}
			return item;
		}
	}
}
