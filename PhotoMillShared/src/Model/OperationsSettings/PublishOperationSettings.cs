/*
 * Publish settings for one collection. Gallery and slideshow switches and the slideshow rating
 * filter are not stored in fields; they are read and written through fixed job slots in the
 * inherited JobsArguments. Interstitial slide spacing, interstitial path and gallery page size are
 * copied from the collection at construction and kept in fields. Validation covers only the two
 * interstitial properties, with static checks that can also be called without an instance.
 */
using System.IO;
using System.Runtime.Serialization;
using Priveria.Extensions.System;
using Priveria.PhotoMill.Communication;
using Priveria.PhotoMill.Model.ImageProcessing;

namespace Priveria.PhotoMill.Model.OperationsSettings
{
	public class PublishOperationSettings : ImageResizeOperationSettings
	{
		#region Constructors

		public PublishOperationSettings(ImageCollections.ImageCollection imageCollection)
			: base(imageCollection)
		{
			// These three values are copied once; later changes on the collection are not picked
			// up.
			SlideshowInterstitialSlideSpacing = imageCollection.SlideshowInterstitialSlideSpacing;
			SlideshowInterstitialSlidePath = imageCollection.SlideshowInterstitialSlidePath;
			GalleryPageSize = imageCollection.GalleryPageSize;
		}

		#endregion

		/// <summary>
		/// The gallery counts as generated when the thumbnails job is included.
		/// </summary>
		private bool GetGalleryIsGenerated()
		{
			return JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_GalleryThumbnails].IncludeInBatch;
		}

		/// <summary>
		/// Both gallery jobs are switched together, so the thumbnails job read by
		/// GetGalleryIsGenerated matches the gallery job.
		/// </summary>
		private void SetGalleryIsGenerated(bool value)
		{
			JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_GalleryThumbnails].IncludeInBatch = value;
			JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Gallery].IncludeInBatch = value;
		}

		private bool GetSlideshowIsGenerated()
		{
			return JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Slideshow].IncludeInBatch;
		}

		private void SetSlideshowIsGenerated(bool value)
		{
			JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Slideshow].IncludeInBatch = value;
		}

		private int _SlideshowInterstitialSlideSpacing;

		private string _SlideshowInterstitialSlidePath;

		/// <summary>
		/// The direct cast throws InvalidCastException if the slideshow slot holds a different job
		/// argument type.
		/// </summary>
		private int GetSlideshowFilterRatingMinimum()
		{
			return ((ImageProcessingJobArguments)JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Slideshow]).FilterRatingMinimum;
		}

		private void SetSlideshowFilterRatingMinimum(int value)
		{
			((ImageProcessingJobArguments)JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Slideshow]).FilterRatingMinimum = value;
		}

		private int _galleryPageSize;

		#region Public Properties

		/// <summary>
		/// The getter reads the job slot each time, so the value reflects any change made directly
		/// to JobsArguments.
		/// </summary>
		[DataMember]
		public bool GalleryIsGenerated
		{
			get { return GetGalleryIsGenerated(); }
			set { this.SetWrappedField("GalleryIsGenerated", value, GetGalleryIsGenerated, SetGalleryIsGenerated); }
		}

		[DataMember]
		public bool SlideshowIsGenerated
		{
			get { return GetSlideshowIsGenerated(); }
			set { this.SetWrappedField("SlideshowIsGenerated", value, GetSlideshowIsGenerated, SetSlideshowIsGenerated); }
		}

		[DataMember]
		public int SlideshowFilterRatingMinimum
		{
			get { return GetSlideshowFilterRatingMinimum(); }
			set { this.SetWrappedField("SlideshowFilterRatingMinimum", value, GetSlideshowFilterRatingMinimum, SetSlideshowFilterRatingMinimum); }
		}

		[DataMember]
		public int SlideshowInterstitialSlideSpacing
		{
			get { return _SlideshowInterstitialSlideSpacing; }
			set
			{
				if (_SlideshowInterstitialSlideSpacing == value) return;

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
				if (_SlideshowInterstitialSlidePath == value) return;

				_SlideshowInterstitialSlidePath = value;
				OnPropertyChanged("SlideshowInterstitialSlidePath");
			}
		}

		public ImageProcessingJobArguments SlideshowJobArguments
		{
			get
			{
				bool strict = true;
				return (JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Slideshow]).CastTo<ImageProcessingJobArguments>(strict);
			}
		}

		/// <summary>
		/// Order is fixed: the gallery job first, then the gallery thumbnails job.
		/// </summary>
		public ImageProcessingJobArguments[] GalleryJobArgumentsCollection
		{
			get
			{
				bool strict = true;
				return new[]
				       	{
				       		(JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_Gallery]).CastTo<ImageProcessingJobArguments>(strict),
				       		(JobsArguments.Jobs[ImageCollections.ImageCollection.C_JOBIDX_GalleryThumbnails]).CastTo<ImageProcessingJobArguments>(strict)
				       	};
			}
		}

		[DataMember]
		public int GalleryPageSize
		{
			get { return _galleryPageSize; }
			set
			{
				if(_galleryPageSize == value) return;

				_galleryPageSize = value;
				OnPropertyChanged("GalleryPageSize");
			}
		}

		#endregion

		#region Validation Methods

		/// <summary>
		/// Any failing interstitial property produces the same generic slideshow message; the
		/// per-property messages come from DoGetValidationPropertyError.
		/// </summary>
		protected override UserMessage DoGetValidationObjectError()
		{
			foreach (var propertyName in new[] { "SlideshowInterstitialSlidePath", "SlideshowInterstitialSlideSpacing" })
			{
				if (DoGetValidationPropertyError(propertyName) != null)
					return new UserMessage(UserMessageType.ValidationError, "ValidationError.PublishOperationSettings", "", "There are problems with your slideshow choices. Please fix the highlighted errors and try again.");
			}

			return null;
		}

		/// <summary>
		/// Property names other than the two interstitial ones always validate as correct.
		/// </summary>
		protected override UserMessage DoGetValidationPropertyError(string propertyName)
		{
			switch (propertyName)
			{
				case "SlideshowInterstitialSlidePath":
					return GetSlideshowInterstitialSlidePathError(SlideshowInterstitialSlidePath);
				case "SlideshowInterstitialSlideSpacing":
					return GetSlideshowInterstitialSlideSpacingError(SlideshowInterstitialSlideSpacing);
			}

			return null;
		}

		/// <summary>
		/// Zero is accepted; only negative spacing is an error.
		/// </summary>
		public static UserMessage GetSlideshowInterstitialSlideSpacingError(int value)
		{
			return value < 0 ? new UserMessage(UserMessageType.ValidationError, MessageIds.PublishOperationSettingsSlideshowInterstitialSlideSpacingLT0, "SlideshowInterstitialSlideSpacing", MessageTexts.PublishOperationSettingsSlideshowInterstitialSlideSpacingLT0) : null;
		}

		/// <summary>
		/// A null or empty path means no interstitial folder and is valid. Otherwise the directory
		/// must exist and hold at least one "*.jpg" file in its top level; subfolders are not
		/// searched.
		/// </summary>
		public static UserMessage GetSlideshowInterstitialSlidePathError(string value)
		{
			if (! string.IsNullOrEmpty(value))
			{
				if(! Directory.Exists(value))
				{
					return new UserMessage(UserMessageType.ValidationError, MessageIds.PublishOperationSettingsSlideshowInterstitialSlidePathInvalid, "SlideshowInterstitialSlidePath", MessageTexts.PublishOperationSettingsSlideshowInterstitialSlidePathInvalid);
				}

				var files = Directory.GetFiles(value, "*.jpg");
				if (files.Length == 0)
				{
					return new UserMessage(UserMessageType.ValidationError, MessageIds.PublishOperationSettingsSlideshowInterstitialSlidePathNoImages, "SlideshowInterstitialSlidePath", MessageTexts.PublishOperationSettingsSlideshowInterstitialSlidePathNoImages);
				}
			}

			return null;
		}

		#endregion
	}
}
