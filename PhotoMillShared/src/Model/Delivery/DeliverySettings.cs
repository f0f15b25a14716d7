/*
 * Persisted delivery settings: each object is saved as a "pmdelivery" JSON file in the delivery
 * settings directory, and archiving copies that file under the archive root, mirroring where it
 * sits below the data directory. MediaDeliverySettings adds two template paths whose effective
 * values fall back to defaults in a per-settings subfolder named after the object. Neither class
 * reports validation errors.
 */
using System.IO;
using System.Runtime.Serialization;
using Priveria.Extensions.System.IO;
using Newtonsoft.Json;

namespace Priveria.PhotoMill.Model.Delivery
{
	[DataContract]
	[KnownType(typeof (InternetDeliverySettings))]
	[KnownType(typeof (OpticalMediaDeliverySettings))]
	[KnownType(typeof (UsbMediaDeliverySettings))]
	public abstract class DeliverySettings : PersistentModelObject<DeliverySettings>
	{
		public static readonly string FileExtension = "pmdelivery";
		public static readonly string FileMask = "*." + FileExtension;

		#region Constructors

		[JsonConstructor]
		protected DeliverySettings()
		{
		}

		protected DeliverySettings(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		#endregion

		#region Public Properties

		[DataMember]
		public string Notes { get; set; }

		#endregion

		#region Overrides of PersistentModelObject<DeliverySettings>

		protected override string DoGetFileExtension()
		{
			return FileExtension;
		}

		protected override string DoGetRepositoryDirectory()
		{
			return ApplicationSettings.DeliverySettingsDirectory;
		}

		#endregion

		/// <summary>
		/// The base call replaces {DataDirectory} and {Name} first; this adds
		/// {DeliverySettingsDirectory}, which the media template defaults below depend on.
		/// </summary>
		protected override string DoProcessEffectivePathTags(string template)
		{
			string resolved = base.DoProcessEffectivePathTags(template);

			resolved = resolved.Replace("{DeliverySettingsDirectory}", ApplicationSettings.DeliverySettingsDirectory);

			return resolved;
		}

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
		/// The target directory is created before the copy, and an existing archived file of the
		/// same name is overwritten.
		/// </summary>
		protected override void DoArchive(ArchiveContext context)
		{
			EnsureArchiveDirectory(context);

			string targetPath = DoGetArchiveFilePath(context);

			// Save the file to its new location
			File.Copy(DoGetFilePath(), targetPath, true);
		}

		/// <summary>
		/// The repository directory's path relative to the data directory base is appended to the
		/// archive root, so the archive keeps the same layout as the data directory.
		/// </summary>
		protected override string DoGetArchiveDirectory(ArchiveContext context)
		{
			var relativeProductRepositoryDirectory = ApplicationSettings.DataDirectoryBase.GetRelativePathTo(DoGetRepositoryDirectory());
			var targetDirectory = Path.Combine(context.ArchiveDirectoryBase, relativeProductRepositoryDirectory);
			return targetDirectory;
		}
	}

	/// <summary>
	/// Adds template locations, stored as entered and resolved on read through GetEffectivePath.
	/// </summary>
	public abstract class MediaDeliverySettings : DeliverySettings
	{
		#region Constructors

		[JsonConstructor]
		protected MediaDeliverySettings()
		{
		}

		protected MediaDeliverySettings(ApplicationSettings applicationSettings)
			: base(applicationSettings)
		{
		}

		#endregion

		#region Public Properties

		[DataMember]
		public string ContentsTemplateDirectory { get; set; }

		[DataMember]
		public string ReadmeHtmlTemplateFile { get; set; }

		#region Effective Names

		/// <summary>
		/// An empty ContentsTemplateDirectory resolves to the delivery settings directory, then the
		/// object's Name, then "PreloadFiles". A rooted value is returned unchanged. A relative
		/// value such as "Extra" becomes the delivery settings directory, then Name, then "Extra".
		/// </summary>
		[JsonIgnore]
		public string ContentsTemplateDirectoryEffective
		{
			get { return GetEffectivePath(ContentsTemplateDirectory, @"{DeliverySettingsDirectory}\{Name}\PreloadFiles"); }
		}

		[JsonIgnore]
		public string ReadmeHtmlTemplateFileEffective
		{
			get { return GetEffectivePath(ReadmeHtmlTemplateFile, @"{DeliverySettingsDirectory}\{Name}\readme.template.htm"); }
		}

		#endregion

		#endregion
	}
}
