/*
 * Base for named model objects saved as one JSON file each. Save wraps the object in a storage
 * container and writes it to the repository directory under its lower-cased Name plus the
 * subclass's extension; Load reads such a file back with ApplicationSettings as the streaming
 * context. Id and Name setters offer hooks that may rewrite or observe a change, LoadDetail
 * changes can be cancelled, and Archive creates the archive root before handing the copy to the
 * subclass.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Priveria.Extensions.System;
using Newtonsoft.Json;
using Priveria.Extensions.System.IO;

namespace Priveria.PhotoMill.Model
{
	[DataContract]
	public abstract class PersistentModelObject<T> : SerializableModelObject, IPersistentObject
		where T : class
	{
		#region Fields

		private string _name;
		private Guid _id;
		private PersistentObjectLoadDetail _loadDetail;
		private PersistentObjectLoadDetail _loadDetailPending;

		#endregion

		#region Constructors

		[JsonConstructor]
		protected PersistentModelObject()
		{
		}

		protected PersistentModelObject(ApplicationSettings applicationSettings) : base(applicationSettings)
		{
			// Only this constructor assigns a fresh Id and marks the object new; the JSON
			// constructor leaves both for deserialization.
			Id = Guid.NewGuid();
			IsNew = true;
		}

		#endregion

		protected override void OnDeserialized(StreamingContext context)
		{
			base.OnDeserialized(context);
			// A freshly read object takes the detail level its serialized form carries, Full
			// unless a subclass overrides SerializedLoadDetail.
			LoadDetail = SerializedLoadDetail;
		}

		protected virtual PersistentObjectLoadDetail SerializedLoadDetail
		{
			get { return PersistentObjectLoadDetail.Full; }
		}

		#region Public Properties

		[DataMember]
		public Guid Id
		{
			get { return _id; }
			set
			{
				if (_id == value) return;

				// The hook may rewrite the incoming value; if it rewrites it to the current Id,
				// nothing changes and no events fire.
				OnIdChanging(_id, ref value);
				if(_id == value) return;

				Guid previousId = _id;
				_id = value;

				OnIdChanged(previousId, _id);
				OnPropertyChanged("Id");
			}
		}

		[DataMember]
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value) return;

				OnNameChanging(_name, ref value);
				if(_name == value) return;

				string previousName = _name;
				_name = value;

				OnNameChanged(previousName, _name);
				OnPropertyChanged("Name");
			}
		}

		[JsonIgnore]
		public PersistentObjectLoadDetail LoadDetail
		{
			get { return _loadDetail; }
			set
			{
				// The pending value guards against re-entry: setting the same value again from
				// inside OnLoadDetailChanging returns at once.
				if (_loadDetail == value || _loadDetailPending == value)
					return;

				bool cancel = false;
				_loadDetailPending = value;

				OnLoadDetailChanging(_loadDetail, _loadDetailPending, ref cancel);
				
				// Pending is reset before the cancel check, so it is cleared whether or not the
				// change is applied.
				_loadDetailPending = PersistentObjectLoadDetail.None;

				if (! cancel)
				{
					_loadDetail = value;
				}
			}
		}

		protected virtual void OnLoadDetailChanging(PersistentObjectLoadDetail previousDetail, PersistentObjectLoadDetail newDetail, ref bool cancel)
		{
		}

		[JsonIgnore]
		public bool IsNew { get; private set; }

		#endregion

		protected virtual PersistentObjectStorageContainer<T> GetStorageContainer(PersistentModelObject<T> data)
		{
			return new PersistentObjectStorageContainer<T>(data);
		}

		protected virtual void OnNameChanged(string previousName, string newName)
		{
		}

		protected virtual void OnNameChanging(string name, ref string value)
		{
		}

		protected virtual void OnIdChanged(Guid previousId, Guid newId)
		{
		}

		protected virtual void OnIdChanging(Guid id, ref Guid value)
		{
		}

		protected abstract string DoGetFileExtension();

		protected abstract string DoGetRepositoryDirectory();

		protected virtual string DoGetFilePath()
		{
			string directory = DoGetRepositoryDirectory();
			string filename = DoGetFileName() + "." + DoGetFileExtension();

			return Path.Combine(directory, filename);
		}

		protected virtual string DoGetFileName()
		{
			// Files are named by the lower-cased Name, so names differing only in case share a
			// file; a null Name throws here.
			return Name.ToLower();
		}

		public bool Save()
		{
			string path = DoGetFilePath();
			bool cancel = false;
			
			OnSaving(path, ref cancel);
			if (cancel)
				return false;

			string containingDirectory = Path.GetDirectoryName(path);
			if(! Directory.Exists(containingDirectory))
				Directory.CreateDirectory(containingDirectory);

			// TypeNameHandling.Auto writes a type name wherever the runtime type differs from the
			// declared one, which lets abstract bases such as Product be read back as their
			// concrete types.
			JsonSerializer serializer = new JsonSerializer()
			{
				Formatting = Formatting.Indented,
				TypeNameHandling = TypeNameHandling.Auto
			};

			using(var writer = new StreamWriter(path))
			using (var jsonTextWriter = new JsonTextWriter(writer))
			{
				serializer.Serialize(jsonTextWriter, GetStorageContainer(this));
				// IsNew is cleared only after serialization completes without throwing.
				IsNew = false;
			}

			return true;
		}

		protected virtual void OnSaving(string path, ref bool cancel)
		{
		}

		public static T Load(ApplicationSettings applicationSettings, string path)
		{
			// The ApplicationSettings in the context are what
			// ImageCollectionReferenceJsonConverter needs to turn collection names back into
			// collections.
			var serializer = new JsonSerializer
				{
					Context = new StreamingContext(StreamingContextStates.Persistence, applicationSettings),
					TypeNameHandling = TypeNameHandling.Auto
				};

			PersistentObjectStorageContainer<T> storageObject = null;
			using (StreamReader reader = new StreamReader(path))
			using (var jsonTextReader = new JsonTextReader(reader))
			{
				storageObject = serializer.Deserialize<PersistentObjectStorageContainer<T>>(jsonTextReader);
			}

			// ReSharper disable PossibleNullReferenceException
			return storageObject.Data.CastTo<T>(tryCastOnly: true);
			// ReSharper restore PossibleNullReferenceException
		}

		/// <summary>
		/// Three cases: an empty value uses the tag template, a rooted path is used as it is, and a
		/// relative path goes under the delivery settings directory in a folder named after Name,
		/// whatever the subclass.
		/// </summary>
		protected string GetEffectivePath(string pathPropertyValue, string defaultPathTemplate)
		{
			if (string.IsNullOrEmpty(pathPropertyValue))
				return DoProcessEffectivePathTags(defaultPathTemplate);
			
			if(Path.IsPathRooted(pathPropertyValue))
				return pathPropertyValue;
			
			return Path.Combine(ApplicationSettings.DeliverySettingsDirectory, Name, pathPropertyValue);
		}

		protected virtual string DoProcessEffectivePathTags(string template)
		{
			string resolved = template;

			resolved = resolved.Replace("{DataDirectory}", ApplicationSettings.DataDirectoryBase);
			resolved = resolved.Replace("{Name}", Name);

			return resolved;
		}

		protected abstract void DoArchive(ArchiveContext context);

		/// <summary>
		/// Creates the archive root first, so DoArchive implementations only need to create their
		/// own subdirectories.
		/// </summary>
		public void Archive(ArchiveContext context)
		{
			var archiveDirectoryBase = context.ArchiveDirectoryBase;

			if (! Directory.Exists(archiveDirectoryBase))
				Directory.CreateDirectory(archiveDirectoryBase);

			DoArchive(context);
		}

		public string GetArchiveDirectory(ArchiveContext context)
		{
			return DoGetArchiveDirectory(context);
		}

		protected abstract string DoGetArchiveDirectory(ArchiveContext context);

		/// <summary>
		/// The archived file keeps the same name as the repository file, only in the archive
		/// directory.
		/// </summary>
		protected virtual string DoGetArchiveFilePath(ArchiveContext context)
		{
			string targetFileName = DoGetFileName() + "." + DoGetFileExtension();
			string targetDirectory = DoGetArchiveDirectory(context);

			string targetPath = Path.Combine(targetDirectory, targetFileName);
			
			return targetPath;
		}

		protected string EnsureArchiveDirectory(ArchiveContext context)
		{
			string targetDirectory = DoGetArchiveDirectory(context);

			if (!Directory.Exists(targetDirectory))
				Directory.CreateDirectory(targetDirectory);

			return targetDirectory;
		}
	}
}
