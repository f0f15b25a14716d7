/*
 * Describes one image file for a collection. It records the path, size and modification time, a
 * fingerprint built from size and date, and an MD5 hash read on demand. From the bitmap metadata
 * it takes the title, caption, date taken, keywords, camera and rating. GetImages builds one image
 * per matching file in a directory by opening each file read-only and passing it to the stream
 * constructor. EqualsFile matches two images by fingerprint and, when asked, by hash as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;
using Priveria.PhotoMill.Communication;

namespace Priveria.PhotoMill.Model.ImageCollections
{
	[DataContract]
	public class ImageCollectionImage : ModelObject
	{

		public static ImageCollectionImage[] GetImages(string directory, ImageClass imageClass, string fileFilter="*.jpg")
		{
			// Only the given directory is searched, not its subdirectories. The array keeps the
			// order Directory.GetFiles returns, and an empty directory gives an empty array.
			var files = Directory.GetFiles(directory, fileFilter);
			var images = new ImageCollectionImage[files.Length];

			for (var fileIndex = 0; fileIndex < files.Length; fileIndex++)
			{
				using(var stream = new FileStream(files[fileIndex], FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					images[fileIndex] = new ImageCollectionImage(stream, imageClass);
				}
			}
			return images;
		}
		public string FilePath { get; set; }

		public ImageCollectionImage()
		{
		}

		private string _fileHash;
		private string GetFileHash(FileStream  imageStream)
		{
			// The hash covers the stream from its current position to its end, and the 16 MD5
			// bytes become 32 lowercase hex characters.
			byte[] bytes;
			using (var md5 = MD5.Create())
			{
				bytes = md5.ComputeHash(imageStream);
			}

			var sb = new StringBuilder();
			for (var i = 0; i < bytes.Length; i++)
			{
				sb.Append(bytes[i].ToString("x2"));
			}
			return sb.ToString();
		}

		// for imported images
		public ImageCollectionImage(FileStream imageStream, ImageClass imageClass)
		{
			FilePath = imageStream.Name;

			ImageClass = imageClass;
			switch (imageClass)
			{
				case ImageClass.CollectionImage: 
					FileCollectionName = Path.GetFileName(FilePath); 
					break;
				case ImageClass.SourceImage: 
					FileImportPath = FilePath; 
					break;
				// Any class other than these two is rejected before the file contents are
				// examined.
				default: throw new ArgumentOutOfRangeException("imageClass");
			}

			FileImportPath = imageStream.Name;
			FileSize = imageStream.Length;
			FileModifiedDate = File.GetLastWriteTimeUtc(FileImportPath);

			// Only the first frame's metadata is read; a frame without BitmapMetadata leaves the
			// metadata fields at their defaults.
			var decoder = BitmapDecoder.Create(imageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
			var frame = decoder.Frames[0];

			var metadata = frame.Metadata as BitmapMetadata;
			if (metadata != null)
			{
				ImageTitle = metadata.Title;
				ImageCaption = metadata.Comment;
				DateTime result;
				// A missing or unparsable date taken leaves ImageDateTaken at DateTime.MinValue,
				// which then shows up in the fingerprint with year 0001.
				if (DateTime.TryParse(metadata.DateTaken, out result)) ImageDateTaken = result;
				// ImageKeywords stays null when the metadata has no keywords.
				if (metadata.Keywords != null && metadata.Keywords.Count > 0)
				{
					ImageKeywords = new Dictionary<string, string>(metadata.Keywords.Count);
					for (var i = 0; i < metadata.Keywords.Count; i++)
					{
						var keyword = metadata.Keywords[i];
						// A keyword repeated in the metadata is kept once.
						ImageKeywords[keyword] = keyword;
					}
				}
				ImageCameraManufacturer = metadata.CameraManufacturer;
				ImageCameraModel = metadata.CameraModel;
				ImageRating = metadata.Rating;
			}

			// The fingerprint combines size and date taken, so 2048 bytes taken at 14:05 gives
			// "2048_yyyy-MM-dd/14:05:00"; HH is a 24-hour clock.
			FileFingerprint = string.Format("{0}_{1}", FileSize.ToString("G"), ImageDateTaken.ToString("yyyy-MM-dd/HH:mm:ss"));
		}

		[DataMember]
		public ImageClass ImageClass { get; set; }
		
		[DataMember]
		public string ImageTitle { get; set; }

		[DataMember]
		public string ImageCaption { get; set; }

		[DataMember]
		public string ImageCameraManufacturer { get; set; }
		[DataMember]
		public string ImageCameraModel { get; set; }

		[DataMember]
		public int CollectionIndex { get; set; }


		[DataMember]
		public string FileImportPath { get; set; }

		[DataMember]
		public string FileCollectionName { get; set; }

		[DataMember]
		protected string FileHash
		{
			get 
			{
				// The hash is computed once from FilePath and kept. While the file does not exist,
				// the value stays unset, and the next read tries again.
				if (string.IsNullOrEmpty(_fileHash))
				{
					if (File.Exists(FilePath))
					{
						using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							_fileHash = GetFileHash(stream);
						}
					}
				}
				return _fileHash;
			}
			set { _fileHash = value; }
		}

		[DataMember]
		public long FileSize { get; set; }

		[DataMember]
		public DateTime FileModifiedDate { get; set; }

		[DataMember]
		public String FileFingerprint { get; set; }


		[DataMember]
		public DateTime ImageDateTaken { get; set; }

		[DataMember]
		public int ImageRating { get; set; }

		[DataMember]
		public Dictionary<string, string> ImageKeywords { get; set; }


		[DataMember]
		public int ImageWidth { get; set; }
		[DataMember]
		public int ImageHeight { get; set; }

		public bool EqualsFile(ImageCollectionImage image, bool forceFullCompare=false)
		{
			var result = string.Equals(FileFingerprint, image.FileFingerprint, StringComparison.Ordinal);
			// The hash, which may mean reading both files, is compared only when the fingerprints
			// match and forceFullCompare is set.
			if (!result || !forceFullCompare) return result;

			result &= string.Equals(FileHash, image.FileHash, StringComparison.Ordinal);
			return result;
		}

		protected override string[] DoGetValidationPropertyNames()
		{
			return new string[0];
		}

		protected override UserMessage DoGetValidationObjectError()
		{
			return null;
		}

		protected override UserMessage DoGetValidationPropertyError(string propertyName)
		{
			return null;
		}
	}
}
