/*
 * Repository of persisted objects keyed by Guid whose files are named after the item's Name, not
 * its Id. Enumeration loads each file whose name is not yet registered and collects the ids; a
 * name-to-id map, kept current through the register, unregister and clear hooks, lets items be
 * found by name. Lookup by id first forces one enumeration, since no id can be mapped to a file
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Priveria.Extensions.System;

namespace Priveria.PhotoMill.Model
{
	public abstract class PersistentModelObjectByIdRepository<TItem, TRepository> : PersistentModelObjectRepository<Guid, TItem, TRepository>
		where TItem : PersistentModelObject<TItem>
		where TRepository : PersistentModelObjectRepository<Guid, TItem, TRepository>
	{
		private Dictionary<string, Guid> _idsByFilename;

		protected PersistentModelObjectByIdRepository(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
			_idsByFilename = new Dictionary<string, Guid>();
		}

		protected override bool DoTryEnumerateKeys(out HashSet<Guid> result)
		{
			result = new HashSet<Guid>();

			IList<string> repositoryFilenames;
			if (! DoTryEnumerateRepositoryFilenames(out repositoryFilenames, RepositoryFilenameInfo.FullPath))
				return false;

			foreach (var filename in repositoryFilenames)
			{
				// The file name without extension is taken as the item's name for the lookup
				// below; names that come out empty are skipped.
				var name = Path.GetFileNameWithoutExtension(filename);

				if (string.IsNullOrEmpty(name))
					continue;

				TItem item;
				// Items already registered under this name are reused rather than read from disk
				// again.
				if(! DoTryGetValue(name, out item))
				{
					item = DoLoadItem(filename);
					RegisterItem(item, false);
				}

				result.Add(DoGetItemKey(item));
			}

			return true;
		}

		#region Public Signatures

		public TItem this[string name]
		{
			get
			{
				TItem item;
				if(! TryGetValue(name, out item))
					throw new KeyNotFoundException(string.Format("Item name \"{0}\" not found", name));

				return item;
			}
		}

		public bool TryGetValue(string name, out TItem item)
		{
			EnsureIsEnumerated();

			return DoTryGetValue(name, out item);
		}

		/// <summary>
		/// Two steps: name to Guid through the map, then Guid to item through the base repository.
		/// </summary>
		protected bool DoTryGetValue(string name, out TItem item)
		{
			Guid itemKey;
			if (! _idsByFilename.TryGetValue(name, out itemKey))
			{
				item = null;
				return false;
			}

			return TryGetValue(itemKey, out item);
		}

		#endregion

		#region Overrides of PersistentModelObjectRepository<Guid,TItem,TRepository>

		/// <summary>
		/// An item's file is named after the item, not its id, so an id is found by enumerating the
		/// repository once; an id still unknown after that is not in the repository.
		/// </summary>
		protected override bool DoTryLoadItem(Guid key, out TItem result)
		{
			if (IsEnumerated)
			{
				result = null;
				return false;
			}

			EnsureIsEnumerated();
			return TryGetValue(key, out result);
		}

		protected override string DoGetItemFileName(Guid key)
		{
			// File names come from item names, so no file name can be derived from an id.
			throw new NotSupportedException("PersistentModelObjectByIdRepository does not support on-demand loading of items by ID");
		}

		protected override Guid DoGetItemKey(TItem item)
		{
			return item.Id;
		}

		protected override void OnItemRegistered(Guid key, TItem previousItem, TItem newItem)
		{
			base.OnItemRegistered(key, previousItem, newItem);
			// On a rename, the old name is dropped so only the current name maps to the key; the
			// comparison is ordinal and so case-sensitive.
			if (previousItem != null && ! previousItem.Name.Equals(newItem.Name, StringComparison.Ordinal))
			{
				_idsByFilename.Remove(previousItem.Name);
			}

			_idsByFilename[newItem.Name] = key;			
		}

		protected override void OnItemUnregistered(Guid key, TItem item)
		{
			base.OnItemUnregistered(key, item);
			_idsByFilename.Remove(item.Name);
		}

		protected override void OnCleared()
		{
			base.OnCleared();

			// Cleared together with the base items, so no name can point at an unregistered id.
			_idsByFilename = new Dictionary<string, Guid>();
		}

		#endregion
	}
}
