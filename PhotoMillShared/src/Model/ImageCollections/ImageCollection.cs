/*
 * Models one photo collection that is saved as a file and backed by a directory tree of originals,
 * cached renders and gallery/slideshow output. The collection also holds three image-processing
 * jobs (slideshow, gallery thumbnails, gallery screen images), and most settings properties read
 * and write straight through to those jobs. Construction and deserialisation both start from a
 * fresh Images set and default jobs. Switching LoadDetail to Full, which the Images getter does on
 * first access, builds the folders, points job output into the cache and refreshes images; saving
 * does the same. Name and Title can come from date-token templates, and every Name change
 * recomputes the cleaned relative base path that roots the on-disk paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Newtonsoft.Json;

using Priveria.Extensions.System;
using Priveria.Extensions.System.IO;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.ImageProcessing;
using Priveria.PhotoMill.Model.OperationsSettings;

namespace Priveria.PhotoMill.Model.ImageCollections
{
	/// <summary>
	/// IsReference keeps object identity through serialisation, so shared references are written
	/// once and not duplicated.
	/// </summary>
	[DataContract(IsReference = true)]
	public class ImageCollection : PersistentModelObject<ImageCollection>
	{
		public static readonly string FileExtension = "imagecollection";
		/// <summary>
		/// Extension has no dot; the mask adds "*." for directory searches, giving
		/// "*.imagecollection".
		/// </summary>
		public static readonly string FileMask = "*." + FileExtension;
		/// <summary>
		/// Subfolder of BasePath holding original photos; archiving copies the same-named folder
		/// into the archive bundle.
		/// </summary>
		const string C_RELATIVEPATH_IMAGECATALOG = "OriginalImages";

		/// <summary>
		/// Positions in JobsArguments.Jobs; they must match the order NewJobsArguments adds the
		/// jobs, and SetJobsOutputDirectories relies on at least three jobs existing.
		/// </summary>
		internal const int C_JOBIDX_Slideshow = 0;
		internal const int C_JOBIDX_GalleryThumbnails = 1;
		internal const int C_JOBIDX_Gallery = 2;

		#region Unserialised fields
		/// <summary>
		/// Backing fields; page size and the interstitial settings are still persisted through
		/// their [DataMember] properties, while the two templates, the jobs object and Images are
		/// not.
		/// </summary>
		private string _nameTemplate;
		private string _titleTemplate;
		private JobsArguments _jobsArguments;
		private int _galleryPageSize;
		private int _SlideshowInterstitialSlideSpacing;
		private string _SlideshowInterstitialSlidePath;
		private ImageCollectionImages _images;
		#endregion

		/// <summary>
		/// Looks for DEFAULT.imagecollectiontemplate in the templates directory and returns false,
		/// with template left null, if the directory or file is missing. Otherwise it loads the
		/// file through the collections repository and returns true.
		/// </summary>
		public static bool TryGetDefaultCollectionTemplate(ApplicationSettings applicationSettings, out ImageCollection template)
		{
			template = null;
			string templatesDirectory = applicationSettings.CollectionTemplatesDirectory;
			if (!Directory.Exists(templatesDirectory))
				return false;
			string templateFilePath = Path.Combine(templatesDirectory, "DEFAULT.imagecollectiontemplate");
			if (!File.Exists(templateFilePath))
				return false;
			var repository = applicationSettings.ImageCollections;
			template = repository.Load(templateFilePath);
			return true;
		}

		#region Serialised fields
		/// <summary>
		/// DoInitializeFields sets this to 2 before members are read, so a file without this member
		/// loads as version 2, and a file with it keeps its stored value.
		/// </summary>
		[DataMember]
		int _schemaVersion;
		[DataMember]
		Guid _id;
		// Name is serialized as a backing field name because in code it is 
		// exposed by base class PersistentModelObject as a virtual property
		[DataMember]
		string _name
		{
			get { return Name; }
			set { Name = value; }
		}
		[DataMember]
		string _title;
		/// <summary>
		/// Stored, but also recomputed from Name by OnNameChanged whenever the name changes.
		/// </summary>
		[DataMember]
		string _basePathRelative;

		[DataMember]
		string _inputDirectory;
		[DataMember]
		int _allowArchiveAfterDays;
		#endregion

		#region Construction and [de]serialisation
		[JsonConstructor]
		protected ImageCollection() : base() { }
		/// <summary>
		/// ApplicationSettings must be available through the base before NewJobsArguments runs,
		/// because job paths are built from the data and collections directories.
		/// </summary>
		public ImageCollection(ApplicationSettings applicationSettings) : base(applicationSettings)
		{
			GalleryPageSize = 180;
			Id = Guid.NewGuid();
			DoInitializeFields();
			// Set last, at Summary, so creating a collection does no filesystem work. A later
			// request for Full is refused while the collection is new (see OnLoadDetailChanging).
			LoadDetail = PersistentObjectLoadDetail.Summary;
		}
		/// <summary>
		/// Shared by the constructor and OnDeserializing, so a loaded collection already has Images
		/// and the three default jobs when its members are read. The wrapped [DataMember]
		/// properties write into those jobs, so they would fail if this ran afterwards.
		/// </summary>
		void DoInitializeFields()
		{
			_schemaVersion = 2;
			// Goes through the private setter so the CollectionChanged handler is attached.
			Images = new ImageCollectionImages(this);
			JobsArguments = NewJobsArguments();
		}
		protected override void OnDeserializing(StreamingContext context)
		{
			base.OnDeserializing(context);
			DoInitializeFields();
		}
		/// <summary>
		/// Runs after all members are read; a missing or empty Id gets a new Guid before the base
		/// class finishes its own post-load work.
		/// </summary>
		protected override void OnDeserialized(StreamingContext context)
		{
			if (Id == Guid.Empty)
			{
				// Initialise new Ids on loading collections that were saved without one
				Id = Guid.NewGuid();
			}
			base.OnDeserialized(context);
		}
		#endregion

		/// <summary>
		/// Collections read from file start at Summary level, so the directory creation and image
		/// refresh wait until Full is requested.
		/// </summary>
		protected override PersistentObjectLoadDetail SerializedLoadDetail
		{
			get { return PersistentObjectLoadDetail.Summary; }
		}

		/// <summary>
		/// Only moves to Full are intercepted. A new, unsaved collection cancels the move, so no
		/// directories appear before the first save; otherwise the content is initialised before
		/// the change completes. Other transitions pass through untouched.
		/// </summary>
		protected override void OnLoadDetailChanging(PersistentObjectLoadDetail previousDetail, PersistentObjectLoadDetail newDetail, ref bool cancel)
		{
			if (newDetail == PersistentObjectLoadDetail.Full)
			{
				if (IsNew)
				{
					cancel = true;
					return;
				}
				DoInitializeContent();
			}
		}

		/// <summary>
		/// Returns false and leaves every property unchanged when no default template file exists.
		/// </summary>
		public bool ApplyDefaultTemplate()
		{
			ImageCollection template;
			if (!TryGetDefaultCollectionTemplate(this.ApplicationSettings, out template))
				return false;
			ApplyTemplate(template);
			return true;
		}

		protected override string DoGetFileExtension()
		{
			return FileExtension;
		}
		/// <summary>
		/// Uses the raw Name, whereas BasePath uses the cleaned BasePathRelative. For a name with
		/// no invalid characters the two point to the same folder; with an empty Name this falls
		/// back to the collections root.
		/// </summary>
		protected override string DoGetRepositoryDirectory()
		{
			if (!String.IsNullOrEmpty(Name))
				return Path.Combine(this.ApplicationSettings.CollectionsDirectory, Name);
			return this.ApplicationSettings.CollectionsDirectory;
		}
		/// <summary>
		/// The order matters: folders first, then job output paths (which may swap in default
		/// jobs), and only then an image refresh and slideshow filter recount, which are skipped
		/// for new collections. Called from OnLoadDetailChanging and OnSaving.
		/// </summary>
		protected void DoInitializeContent()
		{
			EnsureFileSystem();
			SetJobsOutputDirectories();
			if (!IsNew)
			{
				Images.Refresh();
				DoRefreshSlideshowFilterMatchCount();
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null template. The template's Name and Title become
		/// templates, so their date tokens are expanded now, and the slideshow and gallery settings
		/// are copied over. InputDirectory and GalleryOverlayText are not copied.
		/// </summary>
		public void ApplyTemplate(ImageCollection template)
		{
			if (template == null)
				throw new ArgumentNullException();
			// The NameTemplate setter then overwrites Name with the expanded value, which in turn
			// recomputes BasePathRelative.
			NameTemplate = template.Name;
			TitleTemplate = template.Title;

			SlideshowOverlayText = template.SlideshowOverlayText;
			SlideshowIsGenerated = template.SlideshowIsGenerated;
			SlideshowWatermarkOpacity = template.SlideshowWatermarkOpacity;
			SlideshowFilterRatingMinimum = template.SlideshowFilterRatingMinimum;
			SlideshowInterstitialSlideSpacing = template.SlideshowInterstitialSlideSpacing;
			SlideshowInterstitialSlidePath = template.SlideshowInterstitialSlidePath;

			GalleryIsGenerated = template.GalleryIsGenerated;
			GalleryPageSize = template.GalleryPageSize;
			GalleryWatermarkOpacity = template.GalleryWatermarkOpacity;
			GalleryOutputQuality = template.GalleryOutputQuality;
			GalleryOutputLongSide = template.GalleryOutputLongSide;
		}

		/// <summary>
		/// Expands date tokens from the current local time in the current culture. For a March date
		/// in English, [*MMM*] becomes "Mar", [*MM*] becomes "03" and [*M*] becomes "3". The result
		/// depends on when it is called, so ValueMatchesTemplate compares against today's
		/// expansion. Any other bracketed token, such as [*InputFilename*], is left as is.
		/// </summary>
		private string GetTokenReplacedValue(string input)
		{
			DateTime now = DateTime.Now;
			input = input.Replace("[*MMM*]", now.ToString("MMM"));
			input = input.Replace("[*MM*]", now.ToString("MM"));
			// The % prefix makes a lone "M" or "d" a custom format; without it .NET reads the
			// single letter as a standard date pattern.
			input = input.Replace("[*M*]", now.ToString("%M"));
			input = input.Replace("[*yyyy*]", now.ToString("yyyy"));
			input = input.Replace("[*yy*]", now.ToString("yy"));
			input = input.Replace("[*dddd*]", now.ToString("dddd"));
			input = input.Replace("[*ddd*]", now.ToString("ddd"));
			input = input.Replace("[*dd*]", now.ToString("dd"));
			input = input.Replace("[*d*]", now.ToString("%d"));
			return input;
		}

		#region Public properties for filesystem paths
		/// <summary>
		/// The fully-qualified OS path of the base directory for the collection
		/// </summary>
		public string BasePath { get { return Path.Combine(this.ApplicationSettings.CollectionsDirectory, BasePathRelative); } }
		/// <summary>
		/// The absolute path of the collection's image cache
		/// </summary>
		public string ImageCachePath { get { return Path.Combine(this.DoGetRepositoryDirectory(), "Cache"); } }
		/// <summary>
		/// The absolute path of the image collection's source folder for original photo files
		/// </summary>
		public string ImageCatalogPath { get { return Path.Combine(BasePath, C_RELATIVEPATH_IMAGECATALOG); } }
		/// <summary>
		/// The output folder for the gallery pages (HTML, thumbnail and screen images) of the collection
		/// </summary>
		public string GalleryOutputDirectory { get { return Path.Combine(BasePath, "Gallery"); } }
		/// <summary>
		/// The output folder for the slideshow of the collection
		/// </summary>
		public string SlideshowOutputDirectory { get { return Path.Combine(BasePath, "Slideshow"); } }

		/// <summary>
		/// The publish URL for the collection, if the gallery is generated
		/// </summary>
		public string GalleryOutputUrl
		{
			get
			{
				return "http://localhost/index.htm";
			}
		}
		#endregion

		#region PersistentModelObject overrides
		/// <summary>
		/// Fills InputDirectory with the computed default only when settings exist and no directory
		/// is set yet; an existing choice is kept.
		/// </summary>
		protected override void OnApplicationSettingsChanged(ApplicationSettings previousApplicationSettings, ApplicationSettings applicationSettings)
		{
			base.OnApplicationSettingsChanged(previousApplicationSettings, applicationSettings);
			if (this.ApplicationSettings != null && String.IsNullOrEmpty(InputDirectory))
				InputDirectory = InputDirectoryDefault;
		}

		/// <summary>
		/// Raises IsValid because Name validation depends on the name. Assigning BasePathRelative
		/// also raises BasePath, since every on-disk path is derived from it.
		/// </summary>
		protected override void OnNameChanged(string previousName, string newName)
		{
			base.OnNameChanged(previousName, newName);

			// Notify WPF Name dependencies
			OnPropertyChanged("Name");
			OnPropertyChanged("IsValid");

			// Update dependent Name views 
			BasePathRelative = GetBasePathRelative(Name);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// A null or blank template is stored but leaves Name alone. A non-blank one replaces Name
		/// with its expansion each time the template text changes; setting the same text again does
		/// nothing.
		/// </summary>
		public string NameTemplate
		{
			get { return _nameTemplate; }
			set
			{
				if (_nameTemplate == value)
					return;
				_nameTemplate = value;
				OnPropertyChanged("NameTemplate");

				if (!String.IsNullOrWhiteSpace(_nameTemplate))
					Name = GetTokenReplacedValue(_nameTemplate);
			}
		}

		/// <summary>
		/// Also raises IsValid, since the Title checks in DoGetValidationPropertyError read this
		/// value.
		/// </summary>
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title == value)
					return;
				_title = value;
				OnPropertyChanged("Title");
				OnPropertyChanged("IsValid");
			}
		}
		public string TitleTemplate
		{
			get { return _titleTemplate; }
			set
			{
				if (_titleTemplate == value)
					return;
				_titleTemplate = value;
				OnPropertyChanged("TitleTemplate");

				if (!String.IsNullOrWhiteSpace(_titleTemplate))
					Title = GetTokenReplacedValue(_titleTemplate);
			}
		}
		/// <summary>
		/// The getter turns null into "", so the Path.Combine calls in BasePath and the paths built
		/// on it get a string. The setter is private; outside deserialisation, only OnNameChanged
		/// assigns it.
		/// </summary>
		public string BasePathRelative
		{
			get { return _basePathRelative ?? ""; }
			private set
			{
				if (_basePathRelative == value)
					return;
				_basePathRelative = value;
				OnPropertyChanged("BasePathRelative");
				OnPropertyChanged("BasePath");
				OnPropertyChanged("IsValid");
			}
		}
		/// <summary>
		/// Recomputed and checked against disk on every read, in order: an ImportQueue folder under
		/// the data directory, the user's Pictures folder, the process's current directory, and
		/// finally "".
		/// </summary>
		public string InputDirectoryDefault
		{
			get
			{
				// If the photographer put a directory called ImportQueue in the data folder,
				// it'll be used for the initial import directory on the new collection page, because
				// they might like a simple, well-known path to place new files in
				string importQueueDirectory = Path.Combine(this.ApplicationSettings.DataDirectoryBase, "ImportQueue");
				if (Directory.Exists(importQueueDirectory))
					return importQueueDirectory;
				string picturesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
				if (Directory.Exists(picturesDirectory))
					return picturesDirectory;
				string currentDirectory = Directory.GetCurrentDirectory();
				if (Directory.Exists(currentDirectory))
					return currentDirectory;
				return "";
			}
		}
		public string InputDirectory
		{
			get
			{
				return _inputDirectory;
			}
			set
			{
				if (_inputDirectory == value)
					return;
				_inputDirectory = value;
				OnPropertyChanged("InputDirectory");
			}
		}
		/// <summary>
		/// An assigned jobs object is bound to this collection as its input, with the explicit
		/// input directory and image list cleared, so the jobs take their images from the
		/// collection.
		/// </summary>
		public JobsArguments JobsArguments
		{
			get { return _jobsArguments; }
			set
			{
				if (_jobsArguments == value)
					return;
				_jobsArguments = value;
				if (_jobsArguments != null)
				{
					_jobsArguments.InputImageCollection = this;
					_jobsArguments.InputDirectoryAbsolute = "";
					_jobsArguments.InputImages = null;
				}
				OnPropertyChanged("JobsArguments");
			}
		}
		/// <summary>
		/// Reading Images here can promote the collection to Full load. Traces: 0 items and 0 files
		/// gives "No Images"; 0 items and 5 files gives "5 Images*"; 7 items gives "7 Images*"
		/// whatever the file count.
		/// </summary>
		public string ImagesCountLabelText
		{
			get
			{
				if (Images == null)
					return "ERROR: Images Collection Not Initialised";
				int itemCount = Images.ImageCatalogItemCount;
				if (itemCount == 0)
				{
					int fileCount = Images.ImageCatalogFileCount;
					if (fileCount == 0)
						return "No Images";
					else if (fileCount > Images.ImageCatalogItemCount)
						return String.Format("{0} Images*", fileCount);
				}
				return String.Format("{0} Images*", itemCount);
			}
		}
		/// <summary>
		/// With 10 files and 7 indexed items this returns "10 Images in Collection. 3 Images are
		/// not yet Indexed."; when the items are not fewer than the files, only the item count is
		/// shown.
		/// </summary>
		public string ImagesCountDescriptionText
		{
			get
			{
				if (Images == null)
					return "ERROR: Images Collection Not Initialised";
				int fileCount = Images.ImageCatalogFileCount;
				if (Images.ImageCatalogItemCount < fileCount)
					return String.Format("{0} Images in Collection. {1} Images are not yet Indexed.", fileCount, fileCount - Images.ImageCatalogItemCount);
				else
					return String.Format("{0} Images in Collection", Images.ImageCatalogItemCount);
			}
		}
		#endregion

		#region ImageProcessing properties
		#region Properties promoted from JobArguments
		// Promotion of a selection of JobArguments properties to first-class 
		// view emphasis and convenience
		[DataMember]
		public bool GalleryIsGenerated
		{
			// Reads only the thumbnails job, while the setter writes both the thumbnails and
			// screen jobs, so the two stay in step when changed through this property.
			get { return GetGalleryIsGenerated(); }
			set { this.SetWrappedField<bool>("GalleryIsGenerated", value, GetGalleryIsGenerated, SetGalleryIsGenerated); }
		}
		private bool GetGalleryIsGenerated()
		{
			return (this.JobsArguments.Jobs[C_JOBIDX_GalleryThumbnails].IncludeInBatch);
		}
		private void SetGalleryIsGenerated(bool value)
		{
			this.JobsArguments.Jobs[C_JOBIDX_GalleryThumbnails].IncludeInBatch = value;
			this.JobsArguments.Jobs[C_JOBIDX_Gallery].IncludeInBatch = value;
		}
		[DataMember]
		public int GalleryWatermarkOpacity
		{
			get { return GetGalleryWatermarkOpacity(); }
			set { this.SetWrappedField("GalleryWatermarkOpacity", value, GetGalleryWatermarkOpacity, SetGalleryWatermarkOpacity); }
		}
		private int GetGalleryWatermarkOpacity()
		{
			// The cast throws InvalidCastException if the job at this index is not an
			// ImageProcessingJobArguments; NewJobsArguments only creates that type.
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).WatermarkOpacity;
		}
		private void SetGalleryWatermarkOpacity(int value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).WatermarkOpacity = value;
		}
		[DataMember]
		public int GalleryOutputQuality
		{
			get { return GetGalleryOutputQuality(); }
			set { this.SetWrappedField("GalleryOutputQuality", value, GetGalleryOutputQuality, SetGalleryOutputQuality); }
		}
		private int GetGalleryOutputQuality()
		{
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OutputQuality;
		}
		private void SetGalleryOutputQuality(int value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OutputQuality = value;
		}
		[DataMember]
		public int GalleryOutputLongSide
		{
			get { return GetGalleryOutputLongSide(); }
			set { this.SetWrappedField("GalleryOutputLongSide", value, GetGalleryOutputLongSide, SetGalleryOutputLongSide); }
		}
		private int GetGalleryOutputLongSide()
		{
			// OutputLongSide is nullable; a null reads as 0, which the 800–3072 validation check
			// rejects.
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OutputLongSide ?? 0;
		}
		private void SetGalleryOutputLongSide(int value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OutputLongSide = value;
		}
		[DataMember]
		public string GalleryOverlayText
		{
			get { return GetGalleryOverlayText(); }
			set { this.SetWrappedField("GalleryOverlayText", value, GetGalleryOverlayText, SetGalleryOverlayText); }
		}
		private string GetGalleryOverlayText()
		{
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OverlayText;
		}
		private void SetGalleryOverlayText(string value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Gallery]).OverlayText = value;
		}
		[DataMember]
		public int GalleryPageSize
		{
			// Defaults to 180 from the public constructor; ApplyTemplate copies it from the
			// template.
			get { return _galleryPageSize; }
			set
			{
				if (_galleryPageSize == value)
					return;
				_galleryPageSize = value;
				OnPropertyChanged("GalleryPageSize");
			}
		}
		[DataMember]
		public bool SlideshowIsGenerated
		{
			get { return GetSlideshowIsGenerated(); }
			set { this.SetWrappedField<bool>("SlideshowIsGenerated", value, GetSlideshowIsGenerated, SetSlideshowIsGenerated); }
		}
		private bool GetSlideshowIsGenerated()
		{
			return (this.JobsArguments.Jobs[C_JOBIDX_Slideshow].IncludeInBatch);
		}
		private void SetSlideshowIsGenerated(bool value)
		{
			this.JobsArguments.Jobs[C_JOBIDX_Slideshow].IncludeInBatch = value;
		}
		[DataMember]
		public int SlideshowWatermarkOpacity
		{
			get { return GetSlideshowWatermarkOpacity(); }
			set { this.SetWrappedField("SlideshowWatermarkOpacity", value, GetSlideshowWatermarkOpacity, SetSlideshowWatermarkOpacity); }
		}
		private int GetSlideshowWatermarkOpacity()
		{
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).WatermarkOpacity;
		}
		private void SetSlideshowWatermarkOpacity(int value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).WatermarkOpacity = value;
		}
		[DataMember]
		public string SlideshowOverlayText
		{
			get { return GetSlideshowOverlayText(); }
			set { this.SetWrappedField("SlideshowOverlayText", value, GetSlideshowOverlayText, SetSlideshowOverlayText); }
		}
		private string GetSlideshowOverlayText()
		{
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).OverlayText;
		}
		private void SetSlideshowOverlayText(string value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).OverlayText = value;
		}
		[DataMember]
		public int SlideshowFilterRatingMinimum
		{
			get
			{
				return GetSlideshowFilterRatingMinimum();
			}
			set
			{
				// The recount runs only when SetWrappedField reports that the value actually
				// changed.
				if (this.SetWrappedField("SlideshowFilterRatingMinimum", value, GetSlideshowFilterRatingMinimum, SetSlideshowFilterRatingMinimum))
					DoRefreshSlideshowFilterMatchCount();
			}
		}
		/// <summary>
		/// Does nothing below Full load, and checks LoadDetail directly rather than through Images,
		/// so it never triggers loading itself. Otherwise it forces the slideshow job to recompute
		/// its filter matches and tells the UI to re-read the count label.
		/// </summary>
		private void DoRefreshSlideshowFilterMatchCount()
		{
			if (this.LoadDetail != PersistentObjectLoadDetail.Full)
				return;
			var jobArgs = (ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow];
			// force recalculation
			jobArgs.GetFilterMatchedImages(forceRefresh: true);
			// let label update
			OnPropertyChanged("SlideshowFilterMatchCountLabel");
		}
		private int GetSlideshowFilterRatingMinimum()
		{
			return ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).FilterRatingMinimum;
		}
		private void SetSlideshowFilterRatingMinimum(int value)
		{
			((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).FilterRatingMinimum = value;
		}
		[DataMember]
		public int SlideshowInterstitialSlideSpacing
		{
			get { return _SlideshowInterstitialSlideSpacing; }
			set
			{
				if (_SlideshowInterstitialSlideSpacing == value)
					return;
				_SlideshowInterstitialSlideSpacing = value;
				OnPropertyChanged("SlideshowInterstitialSlideSpacing");
			}
		}
		[DataMember]
		public string SlideshowInterstitialSlidePath
		{
			get { return _SlideshowInterstitialSlidePath; }
			set
			{
				if (_SlideshowInterstitialSlidePath == value)
					return;
				_SlideshowInterstitialSlidePath = value;
				OnPropertyChanged("SlideshowInterstitialSlidePath");
			}
		}
		public string SlideshowFilterMatchCountLabel
		{
			get
			{
				// Calls without forceRefresh; the forced calls in
				// DoRefreshSlideshowFilterMatchCount and OnImagesCollectionChanged are the ones
				// that recompute the matches.
				int count = ((ImageProcessingJobArguments)this.JobsArguments.Jobs[C_JOBIDX_Slideshow]).GetFilterMatchedImages().Count;
				return String.Format("{0} matching images", count);
			}
		}
		#endregion

		#region Images wrapper
		// NOTE: Images should never be null, and is never saved in a serialized
		// collection. It's wrapped solely to provide a single access point for
		// initialisation and observation of Images.
		public ImageCollectionImages Images
		{
			// Any read promotes the collection to Full, which for a saved collection creates
			// folders and refreshes images. For a new collection the promotion is refused and the
			// current instance is returned at Summary level.
			get
			{
				if (this.LoadDetail != PersistentObjectLoadDetail.Full)
					this.LoadDetail = PersistentObjectLoadDetail.Full;
				return _images;
			}
			// Detaches the handler from the old instance before attaching it to the new one, so a
			// replaced Images set can no longer raise change notifications here.
			private set
			{
				if (_images == value)
					return;
				// Unhook observation of Images 
				if (_images != null)
					_images.CollectionChanged -= OnImagesCollectionChanged;
				_images = value;
				// Hook observation of Images 
				if (_images != null)
					_images.CollectionChanged += OnImagesCollectionChanged;
			}
		}
		// Called when the collection contents changes
		private void OnImagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (this.JobsArguments != null)
			{
				// update the Filter match count for any job that uses it
				foreach (JobArguments jobArgs in this.JobsArguments.Jobs)
				{
					ImageProcessingJobArguments imageProcessingJobArgs = jobArgs as ImageProcessingJobArguments;
					if (imageProcessingJobArgs != null)
					{
						imageProcessingJobArgs.GetFilterMatchedImages(forceRefresh: true);
					}
				}
			}
			var dispatcher = (Application.Current != null ? Application.Current.Dispatcher : null);
			if (dispatcher != null)
				dispatcher.Invoke(DispatcherPriority.Normal, (Action)DoOnImagesCollectionChanged);
			else
				DoOnImagesCollectionChanged();
		}
		private void DoOnImagesCollectionChanged()
		{
			// Let dependent views know Images content has changed
			OnPropertyChanged("ImagesCountLabelText");
			OnPropertyChanged("ImagesCountDescriptionText");
			OnPropertyChanged("SlideshowFilterMatchCountLabel");
		}
		#endregion
		#endregion

		#region Filesystem
		// Create the collection filesystem tree structure and required files
		public void EnsureFileSystem()
		{
			if (!Directory.Exists(this.BasePath))
				Directory.CreateDirectory(this.BasePath);
			// Create all top-level directories. Image subdirectories are created
			// as discovered by the importer
			string[] subDirs = new string[] { this.ImageCatalogPath, 
				this.GalleryOutputDirectory,
					this.SlideshowOutputDirectory,  ImageCachePath };
			foreach (var subDir in subDirs)
				if (!Directory.Exists(subDir))
					Directory.CreateDirectory(subDir);
			#region Copy in gallery folder files from WebTemplates when collection is created
			string htdocsTemplateDirectory = Path.Combine(this.ApplicationSettings.GalleryTemplatesDirectory, "htdocs");
			if (Directory.Exists(htdocsTemplateDirectory))
				FileSystem.DirectoryCopy(htdocsTemplateDirectory, this.GalleryOutputDirectory, true /* copySubDirs */, true /* overwrite */);

			string sourceDirectory = this.ApplicationSettings.ApplicationDirectory;
			string overwriteDestinationDirectory = Path.Combine(this.GalleryOutputDirectory, "bin");
			CopyFile(sourceDirectory, destinationDirectory: overwriteDestinationDirectory, filename: "Newtonsoft.Json.dll", overwrite: true);
			CopyFile(sourceDirectory, destinationDirectory: overwriteDestinationDirectory, filename: "PhotoMillWebModule.dll", overwrite: true);
			CopyFile(sourceDirectory, destinationDirectory: overwriteDestinationDirectory, filename: "PhotoMillShared.dll", overwrite: true);
			CopyFile(sourceDirectory, destinationDirectory: overwriteDestinationDirectory, filename: "Priveria.Extensions.System.dll", overwrite: true);

			sourceDirectory = this.ApplicationSettings.GalleryTemplatesDirectory;
			// overwrite is false, so a gallery index page that is already there is left in place.
			CopyFile(sourceDirectory, this.GalleryOutputDirectory, filename: "page_construction.htm", destinationFilename: "index.htm", overwrite: false);
			#endregion
		}
		/// <summary>
		/// Creates the destination folder if needed. Returns false without copying when the target
		/// exists and overwrite is false, and true after a copy. File.Copy throws if the source
		/// file is missing.
		/// </summary>
		bool CopyFile(string sourceDirectory, string destinationDirectory, string filename, string destinationFilename = null, bool overwrite = false)
		{
			string sourceFilePath = Path.Combine(sourceDirectory, filename);
			string destinationFilePath = Path.Combine(destinationDirectory, destinationFilename ?? filename);
			if (!Directory.Exists(destinationDirectory))
				Directory.CreateDirectory(destinationDirectory);
			if (File.Exists(destinationFilePath) && !overwrite)
				return false;
			File.Copy(sourceFilePath, destinationFilePath, overwrite);
			return true;
		}
		#endregion
		#region Serialised storage
		/// <summary>
		/// Every save re-runs content initialisation, so a new collection's folders and job paths
		/// are created when it is first saved.
		/// </summary>
		protected override void OnSaving(string path, ref bool cancel)
		{
			base.OnSaving(path, ref cancel);
			DoInitializeContent();
		}
		#endregion
		#region Collection initialisation
		/// <summary>
		/// If there is no jobs object or it holds fewer than three jobs, it is replaced with
		/// defaults, whose paths are already set, and any settings it held are lost. Otherwise the
		/// three jobs are re-pointed under the current cache path, e.g. ...\Cache\Slideshow,
		/// ...\Cache\Gallery\Thumbnails and ...\Cache\Gallery\Screen, so they follow a renamed
		/// collection.
		/// </summary>
		private void SetJobsOutputDirectories()
		{
			if ((this.JobsArguments == null) || 
				(this.JobsArguments.Jobs == null) || 
				(this.JobsArguments.Jobs.Count < 3))
			{
				this.JobsArguments = NewJobsArguments();
				return;
			}
			var subdirs = new Dictionary<int, string> {
					{ C_JOBIDX_Slideshow , "Slideshow"},
					{ C_JOBIDX_GalleryThumbnails, @"Gallery\Thumbnails"},
					{ C_JOBIDX_Gallery, @"Gallery\Screen"} };
			foreach (int jobIdx in subdirs.Keys)
			{
				ImageProcessingJobArguments jobArgs = this.JobsArguments.Jobs[jobIdx].CastTo<ImageProcessingJobArguments>();
				jobArgs.OutputDirectoryAbsolute = Path.Combine(this.ImageCachePath, subdirs[jobIdx]);
			}
		}
		/// <summary>
		/// Adds the jobs in index order (slideshow, thumbnails, screen), with Order values equal to
		/// the C_JOBIDX constants. Paths use ImageCachePath at call time; if Name is still empty,
		/// that is CollectionsDirectory\Cache until SetJobsOutputDirectories re-points them. Both
		/// watermarked jobs start at opacity 0.
		/// </summary>
		private JobsArguments NewJobsArguments()
		{
			JobsArguments jobsArguments = new JobsArguments(this.ApplicationSettings, this);
			ImageProcessingJobArguments slideshowArgs = new ImageProcessingJobArguments()
			{
				Order = 0,
				IncludeInBatch = true,
				Label = "Generate Slideshow",
				OutputDirectoryAbsolute = Path.Combine(ImageCachePath, "Slideshow"),
				OutputWidth = 1920,
				OutputHeight = 1080,
				OutputQuality = 85,
				OutputCanvasIsFixedSize = true,
				OutputCanvasColor = Color.FromRgb(r: 0, g: 10, b: 70),
				WatermarkPath = Path.Combine(this.ApplicationSettings.DataDirectoryBase, "Watermarks\\watermark.png"),
				WatermarkOpacity = 0, // disabled by default
				OverlayText = "To order this photo, quote photo number [*InputFilename*]",
				GalleryFormatName = "Slideshow"
			};
			jobsArguments.AddJob(slideshowArgs);

			ImageProcessingJobArguments galleryThumbArgs = new ImageProcessingJobArguments()
			{
				Order = 1,
				IncludeInBatch = true,
				Label = "Generate Gallery Thumbnails",
				GalleryOutputUrlRelative = "Thumbnails",
				OutputDirectoryAbsolute = Path.Combine(ImageCachePath, "Gallery", "Thumbnails"),
				OutputLongSide = 220,
				OutputQuality = 90,
				GalleryFormatName = "Thumbnail"
			};
			jobsArguments.AddJob(galleryThumbArgs);

			ImageProcessingJobArguments galleryPageArgs = new ImageProcessingJobArguments()
			{
				Order = 2,
				IncludeInBatch = true,
				Label = "Generate Gallery Pages and Images",
				GalleryOutputUrlRelative = "Screen",
				OutputDirectoryAbsolute = Path.Combine(ImageCachePath, "Gallery", "Screen"),
				OutputLongSide = 2048,
				OutputQuality = 75,
				WatermarkPath = Path.Combine(this.ApplicationSettings.DataDirectoryBase, "Watermarks\\watermark.png"),
				WatermarkOpacity = 0, // disabled by default
				GalleryFormatName = "Screen",
				GalleryGeneratePage = true
			};
			jobsArguments.AddJob(galleryPageArgs);
			return jobsArguments;
		}

		/// <summary>
		/// Expects a non-null name. Strips every invalid path and file-name character, then trims,
		/// so "  My: Photos? " becomes "My Photos" on Windows. A name made only of such characters
		/// becomes "", which the Name check rejects.
		/// </summary>
		public static string GetBasePathRelative(string name)
		{
			string basePath = name;
			foreach (char c in Path.GetInvalidPathChars())
				basePath = basePath.Replace(c.ToString(), "");
			foreach (char c in Path.GetInvalidFileNameChars())
				basePath = basePath.Replace(c.ToString(), "");
			basePath = basePath.Trim();
			return basePath;
		}
		#endregion

		#region Validation
		protected override string DoGetValidationObjectGenericErrorTemplate()
		{
			return base.DoGetValidationObjectGenericErrorTemplate();
		}
		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[] { "Title", "Name",
				"SlideshowInterstitialSlidePath",
				"SlideshowInterstitialSlideSpacing" };
		}
		protected override UserMessage DoGetValidationObjectError()
		{
			return null;
		}
		/// <summary>
		/// Checks run in order and the first failure is returned; null means valid. Quality must be
		/// 10–99 and long side 800–3072, both inclusive.
		/// </summary>
		protected override UserMessage DoGetValidationPropertyError(string propertyName)
		{
			switch (propertyName)
			{
				case "Title":
					if (String.IsNullOrWhiteSpace(this.Title))
						return new UserMessage(
							UserMessageType.ValidationError,
							MessageIds.ImageCollectionTitleEmpty,
							propertyName,
							MessageTexts.ImageCollectionTitleEmpty
							);
					// Rejects a title still equal to its freshly expanded template, i.e. one the
					// user never edited.
					if (ValueMatchesTemplate(Title, TitleTemplate))
						return new UserMessage(
							UserMessageType.ValidationError,
							MessageIds.ImageCollectionTitleDefaultUnchanged,
							propertyName,
							MessageTexts.ImageCollectionTitleDefaultUnchanged
							);
					break;
				case "Name":
					if (String.IsNullOrWhiteSpace(this.Name))
					{
						return new UserMessage(
							UserMessageType.ValidationError,
							"You must enter a name for the collection"
							);
					}
					if (String.IsNullOrWhiteSpace(this.BasePathRelative))
					{
						return new UserMessage(
							UserMessageType.ValidationError,
							"Collection names must contain at least one letter or number");
					}
					// Only new collections are checked, so a saved collection is not flagged for
					// its own existing folder.
					if (IsNew && (Directory.Exists(this.BasePath)))
					{
						UserMessageType msgType = UserMessageType.ValidationError;
						string msg = String.Format(
							"There is already a collection with the name \"{0}\". "
							+ "Please choose another name for your new collection, or open the existing collection instead.", this.Name);
						return new UserMessage(msgType, msg);
					}
					if (ValueMatchesTemplate(Name, NameTemplate))
						return new UserMessage(
							UserMessageType.ValidationError,
							"You must change the default name by typing over any placeholders with the relevant information"
							);
					break;
				case "SlideshowInterstitialSlideSpacing":
					return PublishOperationSettings.GetSlideshowInterstitialSlideSpacingError(SlideshowInterstitialSlideSpacing);
				case "SlideshowInterstitialSlidePath":
					return PublishOperationSettings.GetSlideshowInterstitialSlidePathError(SlideshowInterstitialSlidePath);
				case "GalleryOutputQuality":
					if ((GalleryOutputQuality < 10) || (GalleryOutputQuality > 99))
						return new UserMessage(UserMessageType.ValidationError,
							"You must enter a number between 10 and 99");
					break;
				case "GalleryOutputLongSide":
					if ((GalleryOutputLongSide < 800) || (GalleryOutputLongSide > 3072))
						return new UserMessage(UserMessageType.ValidationError,
							"You must enter a number between 800 and 3072");
					break;
				default:
					break;
			}
			return null;
		}
		/// <summary>
		/// An empty template never matches. Otherwise the template is expanded with the current
		/// date and compared case-insensitively, so "Wedding mar" matches a template "Wedding
		/// [*MMM*]" that expands to "Wedding Mar".
		/// </summary>
		private bool ValueMatchesTemplate(string value, string templateValue)
		{
			if (String.IsNullOrEmpty(templateValue))
				return false;
			string templateReplacedValue = GetTokenReplacedValue(templateValue);
			return String.Equals(value, templateReplacedValue, StringComparison.InvariantCultureIgnoreCase);
		}
		#endregion

		#region Archiving
		/// <summary>
		/// Copies the collection file and the whole originals tree into the archive folder,
		/// overwriting what is there; cache and generated gallery and slideshow output are not
		/// copied.
		/// </summary>
		protected override void DoArchive(ArchiveContext context)
		{
			string archiveDirectoryAbsolute = EnsureArchiveDirectory(context);
			// copy the collection file
			string archivedCollectionFilePath = DoGetArchiveFilePath(context);
			File.Copy(DoGetFilePath(), archivedCollectionFilePath, overwrite: true);
			// copy the image catalog subdirectory to the archive bundle
			string sourceBaseImageCatalogPath = this.ImageCatalogPath;
			string targetBaseImageCatalogPath = Path.Combine(archiveDirectoryAbsolute, ImageCollection.C_RELATIVEPATH_IMAGECATALOG);
			FileSystem.DirectoryCopy(sourceBaseImageCatalogPath, targetBaseImageCatalogPath, includeSubDirectories: true, overwrite: true);
		}
		/// <summary>
		/// Mirrors the repository folder's position under the data directory. If the data directory
		/// is ...\Data and the repository is ...\Data\Collections\Wedding, the result is
		/// &lt;archive base&gt;\Collections\Wedding.
		/// </summary>
		protected override string DoGetArchiveDirectory(ArchiveContext context)
		{
			// returns the repository directory's path relative to the data directory, placed under the archive base
			string relativeDataDirectory = PathExtensions.GetRelativePathTo(this.ApplicationSettings.DataDirectoryBase, DoGetRepositoryDirectory());
			return Path.Combine(context.ArchiveDirectoryBase, relativeDataDirectory);
		}
		#endregion
	}
}
