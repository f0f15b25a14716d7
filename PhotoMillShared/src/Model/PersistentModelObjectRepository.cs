/*
 * Keeps a file-backed cache of persistent model objects, with one JSON file per item in a
 * repository directory. The index maps each key to its item, and a null value marks a key known
 * from the file system but not yet loaded. EnsureIsEnumerated fills these placeholders from file
 * names, and TryGetValue loads and registers an item on first access. Refresh and TryLoadAllItems
 * reread the directory and unregister keys whose files were not seen. The by-name subclass keys
 * items by Name and keeps a Guid-to-name map in step through the register and unregister hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priveria.PhotoMill.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    using Priveria.Extensions.System;

    public abstract class PersistentModelObjectRepository<TKey, TItem, TRepository> : IEnumerable<TItem>
        where TItem : PersistentModelObject<TItem>
        where TRepository : PersistentModelObjectRepository<TKey, TItem, TRepository>
    {
        #region protected enum RepositoryFilenameInfo
        /// <summary>
        /// FullPath starts at 1, so the zero value of this enum falls to the default branch of
        /// DoTryEnumerateRepositoryFilenames and throws.
        /// </summary>
        protected enum RepositoryFilenameInfo
        {
            FullPath = 1,
            Filename,
            FilenameWithoutExtension
        }
        #endregion
        /// <summary>
        /// A null value is a placeholder for an item known by key but not yet loaded from its file.
        /// </summary>
        private Dictionary<TKey, TItem> _index;
        /// <summary>
        /// Set once file-system keys have been merged into the index, and reset by ClearCached.
        /// </summary>
        private bool _isEnumerated;

        private ApplicationSettings _applicationSettings;

        protected PersistentModelObjectRepository(ApplicationSettings applicationSettings)
        {
            // Keys differing only in case share one file (DoGetItemFileName), so string keys are
            // compared ignoring case, and a key read from a file name finds its item.
            _index = typeof(TKey) == typeof(string) ? new Dictionary<TKey, TItem>((IEqualityComparer<TKey>)StringComparer.OrdinalIgnoreCase) : new Dictionary<TKey, TItem>();
            ApplicationSettings = applicationSettings;
        }

        /// <summary>
        /// Note: this property must be private in all drived classes. This enforces it's readonly and can only be set in the constructor.
        /// </summary>
        [JsonIgnore]
        public ApplicationSettings ApplicationSettings
        {
            get
            {
                return _applicationSettings;
            }
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ApplicationSettings");
                }

                _applicationSettings = value;
            }
        }

        /// <summary>
        /// A key equal to default(TKey) is rejected. Re-registering the same instance is a no-op
        /// without the hook, and a null placeholder may be replaced without allowOverwrite.
        /// OnItemRegistered receives the previous item, which is null for a placeholder or a new
        /// key.
        /// </summary>
        public void RegisterItem(TItem item, bool allowOverwrite = false)
        {
			var key = DoGetItemKey(item);

            if (key.Equals(default(TKey)))
            {
                throw new ArgumentException(String.Format("Item \"{0}\" is not a valid item for the repository. It did not return a key", item));
            }

            TItem originalItem;
            bool originalItemFound = _index.TryGetValue(key, out originalItem); // this means the item is already known to the repository
            if (originalItemFound)
            {
                if (originalItem == item)
                {
                    return;
                }
                // Replacing a different loaded item needs allowOverwrite.
                if (originalItem != null && !allowOverwrite)
                {
                    throw new ArgumentException(string.Format("Another item with key \"{0}\" is already registered in the collection", key));
                }
            }

            _index[key] = item;

            OnItemRegistered(key, originalItem, item);
        }

        /// <summary>
        /// Returns false for an unknown key. Removing a placeholder still calls OnItemUnregistered,
        /// with a null item.
        /// </summary>
        public bool UnregisterItem(TKey key)
        {
            TItem item;
            if (!_index.TryGetValue(key, out item))
            {
                return false;
            }

            var result = _index.Remove(key);
            if (result)
            {
                OnItemUnregistered(key, item);
            }
            return result;
        }

        protected virtual void OnItemRegistered(TKey key, TItem previousItem, TItem newItem)
        {
        }

        protected virtual void OnItemUnregistered(TKey key, TItem item)
        {

        }

        protected virtual void OnClearing()
        {
        }

        protected virtual void OnCleared()
        {
        }

        /// <summary>
        /// The hooks wrap the clear. The next Count, Keys, Contains or enumeration rereads the file
        /// names.
        /// </summary>
        public void ClearCached()
        {
            OnClearing();
            _index.Clear();
            IsEnumerated = false;
            OnCleared();
        }

        /// <summary>
        /// Includes unloaded placeholders, so files are counted without being deserialised.
        /// </summary>
        public int Count
        {
            get
            {
                EnsureIsEnumerated();
                return _index.Count;
            }
        }

        /// <summary>
        /// Checks only the index after enumeration and does not load the item.
        /// </summary>
        public bool Contains(TKey key)
        {
            EnsureIsEnumerated();

            return _index.ContainsKey(key);
        }

        protected virtual TItem DoLoadItem(string filePath)
        {
            // The context carries ApplicationSettings for
            // SerializableModelObject.HandleDeserializing. TypeNameHandling.Auto lets type names
            // stored in the file choose derived types.
            var serializer = new JsonSerializer { Context = new StreamingContext(StreamingContextStates.Persistence, ApplicationSettings), TypeNameHandling = TypeNameHandling.Auto };

            var container = DeserializeItemAs<PersistentObjectStorageContainer<TItem>>(serializer, filePath);

            // Each file holds a PersistentObjectStorageContainer whose Data is cast to TItem.
            return Converters.CastTo<TItem>(container.Data, true);
        }

        protected T DeserializeItemAs<T>(JsonSerializer deserializer, string path) where T : class
        {
            T result = null;
            using (TextReader reader = new StreamReader(path))
            using (var jsonReader = new JsonTextReader(reader))
            {
                result = deserializer.Deserialize<T>(jsonReader);
            }

            return result;
        }

        /// <summary>
        /// A loaded item is returned straight from the index. A missing key or a placeholder is
        /// loaded from its file, even if enumeration never listed the key.
        /// </summary>
        public bool TryGetValue(TKey key, out TItem value)
        {
            bool hasKey = _index.TryGetValue(key, out value);
            
            if (!hasKey || value == null)
            {
                if (!DoTryLoadItem(key, out value))
                {
                    value = default(TItem);
                    return false;
                }
                else
                {
                    // Registering with overwrite replaces the placeholder and, in the by-name
                    // subclass, records the item's id.
                    RegisterItem(value, true);
                }
            }
            return true;
        }

        public TItem this[TKey key]
        {
            get
            {
                TItem result;
                if (!TryGetValue(key, out result))
                {
                    throw new KeyNotFoundException(string.Format("Item Id {0} not found in repository", key));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the index's live key collection after enumeration; placeholders are included.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                EnsureIsEnumerated();
                return _index.Keys;
            }
        }

        protected virtual bool IsEnumerated
        {
            get
            {
                return _isEnumerated;
            }
            set
            {
                _isEnumerated = value;
            }
        }
        
        /// <summary>
        /// Adds null placeholders for keys not yet indexed and leaves loaded items untouched. When
        /// the index already had entries, keys that no longer appear are unregistered.
        /// </summary>
        protected void EnsureIsEnumerated()
        {
            if(_isEnumerated)
            {
                return;
            }

            // Get all keys from all items in the repository.
            HashSet<TKey> keys;
            if (!DoTryEnumerateKeys(out keys))
            {
                // If the subclass doesn't implement key enumeration, do not update the repository. 
                // This is typically a when repository has been manually pupulated through registrations.
                if (!IsEnumerated)
                {
                    // In the by-name repository key enumeration fails when the directory does not
                    // exist, so Count, Keys, Contains and enumeration throw there.
                    throw new Exception(@"Error enumerating collection items in Repository");
                }
                return;
            }

            // An empty index has nothing stale, so the pass is skipped.
            bool hadExistingItems = _index.Count > 0;
            foreach (var key in keys)
            {
                if (!_index.ContainsKey(key))
                {
                    _index[key] = null;
                }
            }

            // Remove any cached items that are not part of the collection. This is unlikely to happen
            // in realtime in a normal runtime environment - but is supported to catch completely erroneous conditions
            // or artifical scenarios, or in the future support real-time notification of changes such as using an IPC Dispatcher, etc.
            if (hadExistingItems)
            {
                UnregisterStaleItems(keys);
            }

            IsEnumerated = true;
        }

        /// <summary>
        /// Returns false when the item's file does not exist; errors from DoLoadItem propagate.
        /// </summary>
        protected virtual bool DoTryLoadItem(TKey key, out TItem result)
        {
            var filePath = DoGetItemFilePath(key);
            if(!File.Exists(filePath))
            {
                result = default(TItem);
                return false;
            }

            result = DoLoadItem(filePath);
            return true;
        }

        /// <summary>
        /// When the directory cannot be listed nothing changes. Otherwise any indexed key not found
        /// among the files is unregistered, including items registered by hand without a file.
        /// </summary>
        public void Refresh(bool refreshAll = false, bool replaceExisting = false)
        {
            HashSet<TKey> keys;
            if (!TryLoadAllItems(out keys, refreshAll, replaceExisting))
            {
                return;
            }

            UnregisterStaleItems(keys);
        }
        
        /// <summary>
        /// refreshAll clears the cache first, running OnClearing and OnCleared, so every file is
        /// reloaded. replaceExisting loads every file and overwrites loaded items. keys collects
        /// the keys of the files seen.
        /// </summary>
        protected bool TryLoadAllItems(out HashSet<TKey> keys, bool refreshAll = false, bool replaceExisting = false)
        {
            keys = new HashSet<TKey>();

            // Get list of item files from file system
            IList<string> files;
            if (!DoTryEnumerateRepositoryFilenames(out files, RepositoryFilenameInfo.FullPath))
            {
                return false;
            }

            // Clear the cache when everything is to be reloaded
            if (refreshAll)
            {
                this.ClearCached();
            }

            foreach (var file in files)
            {
                // If we don't need to overwrite, get the name and test to see if it's in the cache (before loading)
                TKey key;
                TItem cached;
                // A key read from the file name avoids deserialising files whose item is already
                // loaded; a key known only as an unloaded placeholder is loaded below.
                if (!replaceExisting && DoTryGetItemKey(file, out key) && _index.TryGetValue(key, out cached) && cached != null)
                {
                    keys.Add(key);
                    continue;
                }

                // Otherwise, either we have to load it, or replace it anyway to we load, get the key, and already have the object
                var item = DoLoadItem(file);
                // A file that yields no item adds no key, so a cached entry under that key is
                // treated as stale by Refresh.
                if (item != null)
                {
                    key = DoGetItemKey(item);
                    // This covers a file whose name gave no key, or a different key. An item
                    // already loaded under the item's own key is kept, and the fresh load is
                    // discarded.
                    if (!replaceExisting && _index.TryGetValue(key, out cached) && cached != null)
                    {
                        keys.Add(key);
                    }
                    else
                    {
                        // With replaceExisting false this only fills a placeholder or a new key,
                        // because the branch above has already kept a loaded item.
                        RegisterItem(item, replaceExisting);
                        keys.Add(key);
                    }
                }
            }

            IsEnumerated = true;

            return true;
        }

        protected int UnregisterStaleItems(HashSet<TKey> keys)
        {
            int count = 0;
            // The keys are compared as the index compares them.
            keys = new HashSet<TKey>(keys, _index.Comparer);
            // Iterates a snapshot because UnregisterItem removes entries from the index during the
            // loop.
            foreach (var key in _index.Keys.ToArray())
            {
                if (!keys.Contains(key))
                {
                    if(UnregisterItem(key))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns false with an empty list when the directory does not exist. Example:
        /// ".../party/party.ext" becomes "party.ext" for Filename and "party" for
        /// FilenameWithoutExtension.
        /// </summary>
        protected bool DoTryEnumerateRepositoryFilenames(out IList<string> result, RepositoryFilenameInfo resultType = RepositoryFilenameInfo.FullPath)
        {
            switch (resultType)
            {    
                case RepositoryFilenameInfo.FullPath:
                case RepositoryFilenameInfo.Filename:
                case RepositoryFilenameInfo.FilenameWithoutExtension:
                    var directory = DoGetRepositoryDirectory();
                    var fileMask = DoGetRepositoryFileMask();

                    if (!Directory.Exists(directory))
                    {
                        result = new string[0];
                        return false;
                    }

                    result = DoGetRepositoryFilePaths(directory, fileMask);

                    if (resultType != RepositoryFilenameInfo.FullPath)
                    {
                        for (int i = 0; i < result.Count; i++)
                        {
                            result[i] = resultType == RepositoryFilenameInfo.Filename ? 
                                Path.GetFileName(result[i]) : 
                                Path.GetFileNameWithoutExtension(result[i]);
                        }
                    }
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("resultType");
            }
        }

        protected virtual IList<string> DoGetRepositoryFilePaths(string baseDirectory, string fileMask)
        {
            return Directory.GetFiles(baseDirectory, fileMask);
        }

        /// <summary>
        /// Example: key "Party" with extension "ext" gives "party.ext" in the repository directory.
        /// </summary>
        protected virtual string DoGetItemFilePath(TKey key)
        {
            var directory = DoGetRepositoryDirectory();
            var fileName = DoGetItemFileName(key) + @"." + DoGetItemFileExtension();
            return Path.Combine(directory, fileName);
        }

        protected virtual string DoGetItemFileName(TKey key)
        {
            return key.ToString().ToLower();
        }

        /// <summary>
        /// Returning false makes EnsureIsEnumerated throw rather than mark the index enumerated.
        /// </summary>
        protected abstract bool DoTryEnumerateKeys(out HashSet<TKey> result);
        protected abstract string DoGetRepositoryDirectory();
        protected abstract string DoGetItemFileExtension();

        protected virtual string DoGetRepositoryFileMask()
        {
            return "*." + DoGetItemFileExtension();
        }

        protected abstract TKey DoGetItemKey(TItem item);
        /// <summary>
        /// This default gives no key, so TryLoadAllItems deserialises every file to learn its key;
        /// the by-name subclass reads the key from the file name.
        /// </summary>
        protected virtual bool DoTryGetItemKey(string filePath, out TKey key)
        {
            key = default(TKey);
            return false;
        }

        #region IEnumerable<TItem> Members

        /// <summary>
        /// Loops over a snapshot of keys and loads each placeholder through TryGetValue, so a full
        /// enumeration loads every item. Keys whose file has gone are skipped.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            // NOTE: Enumeration based on index accounts for unloaded items
            EnsureIsEnumerated();

            var indexContents = _index.Keys.ToArray();
            foreach (var key in indexContents)
            {
                TItem value;
                if (TryGetValue(key, out value))
                {
                    yield return value;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Items are keyed by Name, and _itemNamesById maps each registered item's Id to that name so
    /// items can also be found by Guid.
    /// </summary>
    public abstract class PersistentModelObjectByNameRepository<TItem, TRepository> : PersistentModelObjectRepository<string, TItem, TRepository>
        where TItem : PersistentModelObject<TItem>
        where TRepository : PersistentModelObjectRepository<string, TItem, TRepository>
    {
        private Dictionary<Guid, string> _itemNamesById;
        protected PersistentModelObjectByNameRepository(ApplicationSettings applicationSettings)
            : base(applicationSettings)
        {
            _itemNamesById = new Dictionary<Guid, string>();
        }

        /// <summary>
        /// True puts each item's file in a subdirectory named after the item and makes the file
        /// search recurse.
        /// </summary>
        public abstract bool IsOrganizedBySubdirectory
        {
            get;
        }

        public TItem this[Guid id]
        {
            get
            {
                TItem result;
                if (!TryGetValue(id, out result))
                {
                    throw new KeyNotFoundException(string.Format("Item Id \"{0}\" not found", id));
                }
                return result;
            }
        }

        public bool TryGetValue(Guid id, out TItem item)
        {
            string name;
            if (!TryGetNameById(id, out name))
            {
                item = default(TItem);
                return false;
            }

            return TryGetValue(name, out item);
        }

        /// <summary>
        /// When the id is unknown, one Refresh reloads the directory and registers the items it
        /// finds, which fills the map, and the lookup is retried once. Each lookup of an id that
        /// does not exist therefore scans the directory.
        /// </summary>
        protected bool TryGetNameById(Guid id, out string name)
        {
            bool hasValue;
            int tries = 0;
            while (!(hasValue = _itemNamesById.TryGetValue(id, out name)) && tries < 1)
            {
                Refresh();
                tries++;
            }
            return hasValue;
        }

        protected override bool DoTryEnumerateKeys(out HashSet<string> result)
        {
            IList<string> names;
            if (!DoTryEnumerateRepositoryFilenames(out names, RepositoryFilenameInfo.FilenameWithoutExtension))
            {
                result = new HashSet<string>();
                return false;
            }

            // With the subdirectory layout, each file in any subfolder contributes its own file
            // name.
            result = new HashSet<string>(names);

            return true;
        }

        /// <summary>
        /// When a name's item is replaced by one with another Id, the old id is dropped so it no
        /// longer resolves. The new id is always mapped to the name.
        /// </summary>
        protected override void OnItemRegistered(string name, TItem previousItem, TItem newItem)
        {
            base.OnItemRegistered(name, previousItem, newItem);

            if (previousItem != null)
            {
                if (!previousItem.Id.Equals(newItem.Id))
                {
                    _itemNamesById.Remove(previousItem.Id);
                }
            }
            _itemNamesById[newItem.Id] = name;
        }

        /// <summary>
        /// Placeholders carry no item and so have no id to remove.
        /// </summary>
        protected override void OnItemUnregistered(string name, TItem item)
        {
            base.OnItemUnregistered(name, item);

            if (item != null)
            {
                _itemNamesById.Remove(item.Id);
            }
        }

        /// <summary>
        /// The id map is rebuilt empty along with the cleared index.
        /// </summary>
        protected override void OnCleared()
        {
            base.OnCleared();
            _itemNamesById = new Dictionary<Guid, string>();
        }

        /// <summary>
        /// The key is the file name without its extension, and an empty name fails.
        /// </summary>
        protected override bool DoTryGetItemKey(string filePath, out string key)
        {
            key = Path.GetFileNameWithoutExtension(filePath);
            return !string.IsNullOrEmpty(key);
        }

        protected override string DoGetItemKey(TItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// Example: name "Party" with the subdirectory layout gives ".../Party/party.ext". The
        /// folder keeps the name as given, while the file name is lowercased.
        /// </summary>
        protected override string DoGetItemFilePath(string name)
        {
            var directory = IsOrganizedBySubdirectory ? Path.Combine(DoGetRepositoryDirectory(), name) : DoGetRepositoryDirectory();
            var fileName = DoGetItemFileName(name) + @"." + DoGetItemFileExtension();
            return Path.Combine(directory, fileName);
        }

        /// <summary>
        /// A recursive search is needed because subdirectory-organised files are one level below
        /// the repository directory.
        /// </summary>
        protected override IList<string> DoGetRepositoryFilePaths(string baseDirectory, string fileMask)
        {
            return this.IsOrganizedBySubdirectory ? Directory.GetFiles(baseDirectory, fileMask, SearchOption.AllDirectories) : base.DoGetRepositoryFilePaths(baseDirectory, fileMask);
        }
    }
}
