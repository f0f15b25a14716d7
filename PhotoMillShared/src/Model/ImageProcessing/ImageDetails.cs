/*
 * Stores the descriptive metadata of one image and is also a keyed collection of that image's
 * ImageFormatProperties, keyed by FormatName. An instance is filled from WPF BitmapMetadata or
 * from an ImageCollectionImage. Whenever a format is added, replaced or removed, or the gallery
 * page changes, the overridden collection hooks keep each format's Image and GalleryPage
 * back-references in step. Thumbnail HTML is built lazily from the
 * Template_Element_Gallery_Thumbnail template reached through Gallery. Its [*...*] tokens are
 * replaced by each format first, then by the image itself, then by the gallery page. Static
 * helpers round dates down to blocks of a chosen resolution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using Priveria.PhotoMill.Model.Gallery;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
    /// <summary>
    /// KeyedCollection indexes items by FormatName, so adding a second format with the same name
    /// throws ArgumentException.
    /// </summary>
    public sealed class ImageDetails : KeyedCollection<string, ImageFormatProperties>
    {
        #region Constructors

        public ImageDetails()
        {
        }

        /// <summary>
        /// With null metadata, every property is left unset, and Keywords still reads as an empty
        /// list, unless requireMetadata demands an exception.
        /// </summary>
        public ImageDetails(System.Windows.Media.Imaging.BitmapMetadata metadata, bool requireMetadata = false)
            : this()
        {
            if (metadata == null)
            {
                if (requireMetadata)
                {
                    throw new ArgumentNullException(
                        "metadata",
                        "Image metadata was not provided for new image details!");
                }
                else
                {
                    return;
                }
            }

            Title = metadata.Title;
            Caption = metadata.Comment;
            DateTime theDate;
            // DateTaken stays null when the metadata string is null or can't be parsed in the
            // current culture.
            if (DateTime.TryParse(metadata.DateTaken, out theDate))
            {
                DateTaken = theDate;
            }
            // A null or empty keyword list leaves the backing field null, and the Keywords getter
            // then supplies an empty list.
            if (metadata.Keywords != null && metadata.Keywords.Count > 0)
            {
                Keywords = new List<string>(metadata.Keywords);
            }
            CameraManufacturer = metadata.CameraManufacturer;
            CameraModel = metadata.CameraModel;
        }

        public ImageDetails(ImageCollections.ImageCollectionImage image)
            : this()
        {
            // The title comes from the file name, for example "C:\pics\beach.jpg" gives "beach".
            Title = Path.GetFileNameWithoutExtension(image.FilePath);
            Caption = image.ImageCaption;
            DateTaken = image.ImageDateTaken;
            Keywords = image.ImageKeywords != null ? new List<string>(image.ImageKeywords.Values) : null;
            CameraManufacturer = image.ImageCameraManufacturer;
            CameraModel = image.ImageCameraModel;
        }

        #endregion

        #region Public Components

        /// <summary>
        /// The switch in GetProperty needs compile-time constants, which is why the private const
        /// copies exist. PropertyNames must only hold names that GetProperty matches, or
        /// ProcessTokens throws.
        /// </summary>
        public static readonly string Property_Title = "Title";
        public static readonly string Property_Caption = "Caption";

        public static readonly string[] PropertyNames = new string[] { Property_Title, Property_Caption };
        private const string C_Property_Title = "Title";
        private const string C_Property_Caption = "Caption";

        protected override string GetKeyForItem(ImageFormatProperties item)
        {
            return item.FormatName;
        }

        protected override void InsertItem(int index, ImageFormatProperties item)
        {
            // The base call registers the key first, so a duplicate name throws before any
            // back-reference is assigned.
            base.InsertItem(index, item);
            item.Image = this;
            item.GalleryPage = GalleryPage;
        }

        protected override void SetItem(int index, ImageFormatProperties item)
        {
            base.SetItem(index, item);
            item.Image = this;
            item.GalleryPage = GalleryPage;
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            if (item != null)
            {
                // Back-references are cleared before removal so that a detached format no longer
                // points at this image or its page.
                item.Image = null;
                item.GalleryPage = null;
            }
            base.RemoveItem(index);
        }

        public string CameraManufacturer { get; set; }

        public string CameraModel { get; set; }

        public string Title { get; set; }

        public string Caption { get; set; }

        #region Date Taken

        public DateTime? DateTaken { get; set; }

        public DateTime GetDateTaken(
            int yearResolution = 1,
            int monthResolution = 1,
            int dayResolution = 1,
            int hourResolution = 1,
            int minuteResolution = 1,
            int secondResolution = 0,
            DateTime? defaultDateTaken = null)
        {
            // A null DateTaken returns defaultDateTaken, or DateTime.MinValue, without rounding.
            // With the defaults only seconds are cleared, for example 14:37:52 becomes 14:37:00.
            return DateTaken == null 
                ? (defaultDateTaken ?? DateTime.MinValue) 
                : RoundDateTime(DateTaken.Value, yearResolution, monthResolution, dayResolution, hourResolution, minuteResolution, secondResolution);
        }

        #endregion

        private List<string> _keywords;

        public List<string> Keywords
        {
            get { return _keywords ?? (_keywords = new List<string>()); }
            private set { _keywords = value; }
        }

        #region GalleryPage

        public Gallery.Gallery Gallery
        {
            get
            {
                return GalleryPage == null ? null : GalleryPage.Gallery;
            }
        }

        private GalleryPage _galleryPage;

        public GalleryPage GalleryPage
        {
            get { return _galleryPage; }
            set
            {
                // Assigning the same page again returns early and skips the loop over the formats.
                if (_galleryPage == value)
                {
                    return;
                }
                _galleryPage = value;
                // For all image formats
                for (var i = 0; i < Count; i++)
                {
                    // Each format's GalleryPage follows the image's page, matching what InsertItem
                    // and SetItem assign.
                    this[i].GalleryPage = value;
                }
            }
        }

        #endregion

        public ImageDetails PreviousImage { get; set; }

        public ImageDetails NextImage { get; set; }

        #region ThumbnailHtml

        private string _thumbnailHtml;

        public string ThumbnailHtml
        {
            get
            {
                // The HTML is generated on the first read, and setting null makes the next read
                // regenerate it. Generation dereferences Gallery and GalleryPage, so both must be
                // set first.
                if (_thumbnailHtml == null)
                {
                    GenerateHtml();
                }
                return _thumbnailHtml;
            }
            set
            {
                _thumbnailHtml = value;
            }
        }

        #endregion

        public void GenerateHtml()
        {
            // The steps run in a fixed order: format tokens such as [*Image.<FormatName>...*],
            // then image tokens such as [*Image.Title*], then page tokens under
            // "Image.GalleryPage".
            var tempHtml = Gallery.Template_Element_Gallery_Thumbnail;

            // Each format that this image has
            for (var i = 0; i < Count; i++)
            {
                var imgFormat = this[i];
                var tokenBase = "Image." + imgFormat.FormatName;
                tempHtml = imgFormat.ProcessTokens(tempHtml, tokenBase);
            }

            tempHtml = ProcessTokens(tempHtml, "Image");
            tempHtml = GalleryPage.ProcessTokens(tempHtml, "Image.GalleryPage");

            ThumbnailHtml = tempHtml;
        }

        /// <summary>
        /// The name match is case-sensitive, and any name other than Title or Caption throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            switch (propertyName)
            {
                case C_Property_Caption:
                    return Caption;
                case C_Property_Title:
                    return Title;
                default:
                    throw new ArgumentOutOfRangeException("propertyName", string.Format("Property \"{0}\" not found in Image", propertyName));
            }
        }

        /// <summary>
        /// Replaces tokens with actual values in the supplied template; optionally, recursively calls ProcessTokens for nested image formats
        /// </summary>
        public string ProcessTokens(string template, string tokenBase, bool recursive = false)
        {
            var token = string.Empty;

            // Built-in properties
            foreach (var p in PropertyNames)
            {
                // With tokenBase "Image", this builds "[*Image.Title*]" and "[*Image.Caption*]".
                // The values are HTML-encoded, and a null value makes Replace remove the token.
                token = "[*" + tokenBase + "." + p + "*]";
                template = template.Replace(token, WebUtility.HtmlEncode(GetProperty(p)));
            }

            if (recursive)
            {
                // Let's do all embedded format tokens next; those are nested inside each [*Image] tag
                for (var i = 0; i < Count; i++)
                {
                    var imgFormat = this[i];
                    // Nested format tokens take the form tokenBase.FormatName, for example
                    // "Image.Large" for a format named Large.
                    template = imgFormat.ProcessTokens(template, tokenBase + "." + imgFormat.FormatName);
                }
            }

            return template;
        }

        #region Static Members

        public void SaveNavPrevImageHtml()
        {

        }

        public static DateTime RoundDateTime(
            DateTime? value,
            DateTime defaultValue,
            int yearResolution,
            int monthResolution,
            int dayResolution,
            int hourResolution = 1,
            int minuteResolution = 1,
            int secondsResolution = 0)
        {
            // A null value returns defaultValue unrounded.
            return value == null ? defaultValue : RoundDateTime(value.Value, yearResolution, monthResolution, dayResolution, hourResolution, minuteResolution, secondsResolution);
        }

        /// <summary>
        /// Each part is moved down to the start of its block of resolution units; months and days
        /// count from 1, so their blocks start at 1. A resolution of 1 leaves the part unchanged,
        /// and 0 or less subtracts the whole part. For example, minute 47 with a resolution of 15
        /// becomes 45, month 2 with a resolution of 3 becomes 1, and second 33 with a resolution
        /// of 0 becomes 0.
        /// </summary>
        public static DateTime RoundDateTime(
            DateTime value,
            int yearResolution,
            int monthResolution,
            int dayResolution,
            int hourResolution = 1,
            int minuteResolution = 1,
            int secondResolution = 0)
        {
            if (yearResolution <= 0)
            {
                value = value.AddYears(-value.Year);
            }
            else if (yearResolution > 1)
            {
                // Year blocks count from zero, so 2017 with a resolution of 10 becomes 2010.
                value = value.AddYears(-(value.Year % yearResolution));
            }

            if (monthResolution <= 0)
            {
                // Subtracting the whole month moves to December of the previous year, for example
                // March 2017 becomes December 2016.
                value = value.AddMonths(-value.Month);
            }
            else if (monthResolution > 1)
            {
                // The month step runs before the day step, and AddMonths clamps the day. For
                // example, 31 May with a resolution of 3 gives (5-1)%3 = 1, so the result is 30
                // April.
                value = value.AddMonths(-((value.Month - 1) % monthResolution));
            }

            if (dayResolution <= 0)
            {
                // Subtracting the whole day lands on the last day of the previous month, for
                // example 15 March becomes 28 or 29 February.
                value = value.AddDays(-value.Day);
            }
            else if (dayResolution > 1)
            {
                value = value.AddDays(-((value.Day - 1) % dayResolution));
            }

            if (hourResolution <= 0)
            {
                value = value.AddHours(-value.Hour);
            }
            else if (hourResolution > 1)
            {
                // Hour 17 with a resolution of 6 becomes 12.
                value = value.AddHours(-(value.Hour % hourResolution));
            }

            if (minuteResolution <= 0)
            {
                value = value.AddMinutes(-value.Minute);
            }
            else if (minuteResolution > 1)
            {
                value = value.AddMinutes(-(value.Minute % minuteResolution));
            }

            if (secondResolution <= 0)
            {
                value = value.AddSeconds(-value.Second);
            }
            else if (secondResolution > 1)
            {
                value = value.AddSeconds(-(value.Second % secondResolution));
            }

            return value;
        }

        #endregion

        #endregion
    }
}
