/*
 * Builds a static HTML photo gallery for an image collection. The constructor resolves and checks
 * the templates folder, reads every template file into memory, splits the images into fixed-size
 * pages and links each image to its neighbours and its page. SaveGallery then has each GalleryPage
 * write its HTML in turn, copies the template assets and writes the order page. SaveGalleryArchive
 * zips the output and writes the XML descriptors, naming the archive after the serial derived from
 * the last-updated time. All template text is filled by plain string replacement of [*...*]
 * tokens.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Priveria.Extensions.System;
using Priveria.Extensions.System.IO;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.ImageProcessing;
using Priveria.PhotoMill.Model.Products;
using Priveria.PhotoMill.Zip;

namespace Priveria.PhotoMill.Model.Gallery
{
  public sealed class Gallery
  {
    /// <summary>
    /// Everything the other members use is prepared here, so construction reads the disk and can
    /// throw. The TemplatesDirectory setter rejects a missing folder, and every template file must
    /// exist because LoadTemplate reads each one. galleryPageSize must be positive, since the page
    /// count divides by it and zero throws DivideByZeroException.
    /// </summary>
    public Gallery(ImageCollection imageCollection, ImageDetailsCollection images, int galleryPageSize, DateTime serialTime, string galleryBaseDirectoryRelative = null, string templatesDirectory = null)
    {
      var imagesOutputFolder = imageCollection.GalleryOutputDirectory;

      // This applies only when no folder is given. The first choice is the Templates folder next
      // to the executing assembly, then one two levels above it. The second path is not checked
      // here; the TemplatesDirectory setter checks it.
      if (string.IsNullOrEmpty(templatesDirectory))
      {
        templatesDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Templates";
        if (!Directory.Exists(templatesDirectory))
        {
          templatesDirectory = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\..\Templates"));
        }
      }

      // Setting LastUpdatedTime also recomputes Serial, so the archive name and gallery.xml follow
      // this time.
      LastUpdatedTime = serialTime;
      ImageCollection = imageCollection;

      var imagesCount = images != null ? images.Count : 0;
      GalleryImagesCount = imagesCount;
      GalleryPageSize = galleryPageSize;

      // With no relative part the gallery is written straight into the collection's gallery output
      // directory; otherwise it goes into that subfolder.
      GalleryBaseDirectory = String.IsNullOrEmpty(galleryBaseDirectoryRelative)
                             ? imagesOutputFolder
                             : Path.Combine(imagesOutputFolder, galleryBaseDirectoryRelative);
      // This must be assigned before the LoadTemplate calls below, which combine their file names
      // with it.
      TemplatesDirectory = templatesDirectory;

      Template_Page_Order = LoadTemplate("page_order.htm");
      Template_Page_Gallery = LoadTemplate("page_gallery.htm");
      Template_Page_Image = LoadTemplate("page_image.htm");

      Template_Element_Gallery_Nav_Pager_Item = LoadTemplate("element_gallery-nav-pager-item.htm");
      Template_Element_Gallery_Nav_NextPage = LoadTemplate("element_gallery-nav-nextpage.htm");
      Template_Element_Gallery_Nav_PrevPage = LoadTemplate("element_gallery-nav-prevpage.htm");
      Template_Element_Gallery_Thumbnail = LoadTemplate("element_gallery-thumbnail.htm");

      Template_Element_Image_Img_Landscape = LoadTemplate("element_image-img-landscape.htm");
      Template_Element_Image_Img_Portrait = LoadTemplate("element_image-img-portrait.htm");
      Template_Element_Image_Nav_NextPage = LoadTemplate("element_image-nav-nextpage.htm");
      Template_Element_Image_Nav_PrevPage = LoadTemplate("element_image-nav-prevpage.htm");

      Template_Element_Nav_LanguageSelector = LoadTemplate("element_shared-nav-languageselector.htm");
      Template_GalleryXml = LoadTemplate("gallery.xml");
      Template_SettingsXml = LoadTemplate("settings.xml");

      Title = imageCollection.Title;
      Url = "index.htm";

      // Ceiling division: 25 images at 10 per page give (25 + 9) / 10 = 3 pages, exactly 20 give
      // 2, and 0 images give 0 pages.
      var pagesCount = (imagesCount + galleryPageSize - 1)/galleryPageSize;
      GalleryPageCount = pagesCount;

      // The capacity only preallocates up to three entries; the list still grows to hold all
      // pagesCount pages.
      Pages = new GalleryPagesCollection(Math.Min(pagesCount, 3));
      for (var p = 0; p < pagesCount; p++)
      {
        Pages.Add(new GalleryPage(this, p));
      }

      if (images != null)
      {

        // lastPageIndex starts at -1, so the first image always counts as a page change and
        // becomes page 0's FirstImage.
        var lastPageIndex = -1;
        for (var i = 0; i < GalleryImagesCount; i++)
        {
          // For non-negative i this equals integer division: with 10 per page, image 13 lands on
          // page 1.
          var currentPageIndex = (int) Math.Floor((double) i/galleryPageSize);
          var image = images[i];
          image.PreviousImage = (i > 0) ? images[i - 1] : null;
          image.NextImage = (i < (imagesCount - 1)) ? images[i + 1] : null;

          // On entering a new page, this image starts it and the image before it closes the
          // previous page. With 25 images at 10 per page, the pages cover images 0-9, 10-19 and
          // 20-24.
          if (lastPageIndex != currentPageIndex)
          {
            Pages[currentPageIndex].FirstImage = image;
            if (lastPageIndex >= 0)
            {
              Pages[lastPageIndex].LastImage = image.PreviousImage;
            }
          }
          // The last page is closed here because no later page change will set its LastImage.
          if (i == (GalleryImagesCount - 1))
          {
            Pages[currentPageIndex].LastImage = image;
          }

          image.GalleryPage = Pages[currentPageIndex];
          lastPageIndex = currentPageIndex;
        }

        Images = images;
      }
      else
      {
        // With no images the gallery has zero pages and an empty collection. SaveGallery then
        // writes no page HTML but still copies assets and writes order.htm.
        Images = new ImageDetailsCollection(0);
      }

    }

    public ImageCollection ImageCollection
    {
      get { return _imageCollection; }
      private set
      {
        if (value == null)
        {
          throw new ArgumentNullException("imageCollection");
        }
        _imageCollection = value;
        // ApplicationSettings comes from the collection; SaveGallery and SaveGalleryArchive read
        // the HTTP server hostname from it.
        ApplicationSettings = value.ApplicationSettings;
      }
    }

    public ApplicationSettings ApplicationSettings { get; private set; }

    public DateTime LastUpdatedTime
    {
      get { return _lastUpdatedTime; }
      private set
      {
        _lastUpdatedTime = value;
        Serial = GetSerial(_lastUpdatedTime);
      }
    }

    /// <summary>
    /// Converts the time to UTC and subtracts the Unix time stamp of the fixed UTC epoch built on
    /// the next line. The difference is formatted with the invariant culture, so the serial carries
    /// no culture-specific digits.
    /// </summary>
    public static string GetSerial(DateTime serialTime)
    {
      var unixTime = serialTime.ToUniversalTime().ToUnixTimeStamp();
      var sinceEpochUnixTime = new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc).ToUnixTimeStamp();
      return (unixTime - sinceEpochUnixTime).ToString(CultureInfo.InvariantCulture);
    }

    public string Serial
    {
      get { return _serial; }
      private set
      {
        _serial = value;
      }
    }

    /// <summary>
    /// Pages must save in order, because each SaveHtml call receives the index of the first image
    /// not yet written and returns the next one. The progress delegate is passed through to every
    /// page.
    /// </summary>
    public void SaveGallery(Action<int, int> progressUpdateDelegate = null)
    {

      var imageIndex = 0;
      var pageIndex = 0;
      var images = Images;

      // The loop stops when the pages run out or every image has been written, whichever comes
      // first.
      while (pageIndex < Pages.Count && imageIndex < GalleryImagesCount)
      {
        imageIndex = Pages[pageIndex].SaveHtml(images, imageIndex, progressUpdateDelegate);
        pageIndex++;
      }

      var assetDirectorySrc = Path.Combine(TemplatesDirectory, "htdocs");
      if (Directory.Exists(assetDirectorySrc))
      {
        // Copy asset directory
        var copySubDirs = true;
        var overwrite = true;
        // Copies the whole htdocs tree from the templates folder, subfolders included, overwriting
        // files already in the gallery folder. This is skipped when the templates have no htdocs
        // folder.
        FileSystem.DirectoryCopy(assetDirectorySrc, GalleryBaseDirectory, copySubDirs, overwrite);
      }

      var outputFilePath_Order = Path.Combine(GalleryBaseDirectory, "order.htm");
      // order.htm gets the HTTP server hostname and the language selector snippet. Encoding.UTF8
      // writes a byte-order mark.
      var outputStr_Order = Template_Page_Order.Replace("[*Gallery.HttpServerHostname*]",
                                                        ApplicationSettings.State.HttpServerHostname);
      outputStr_Order = outputStr_Order.Replace("[*Nav.LanguageSelector*]", Template_Element_Nav_LanguageSelector);

      File.WriteAllText(outputFilePath_Order, outputStr_Order, System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Creates the download folder if needed and names the zip after Serial, so serial 123 gives
    /// gallery_123.zip. It then writes gallery.xml and settings.xml into the same folder.
    /// </summary>
    public void SaveGalleryArchive()
    {
      var outputDirAbsolute = Path.Combine(GalleryBaseDirectory, "download");
      // Create Archive Directory
      if (!Directory.Exists(outputDirAbsolute))
      {
        Directory.CreateDirectory(outputDirAbsolute);
      }

      var galleryArchiveFilename = string.Format("gallery_{0}.zip", Serial);
      var galleryOutputFilePath = Path.Combine(outputDirAbsolute, galleryArchiveFilename);

      ZipFileHelper.Create(galleryOutputFilePath, "", GalleryBaseDirectory, new[] { outputDirAbsolute });

      // These XML files are written after ZipFileHelper.Create returns. gallery.xml carries the
      // serial and the archive file name, tying the descriptor to this archive.
      var outputFilePath_GalleryXml = Path.Combine(outputDirAbsolute, "gallery.xml");
      var outputStr_GalleryXml = Template_GalleryXml.Replace("[*Gallery.Serial*]", Serial);
      outputStr_GalleryXml = outputStr_GalleryXml.Replace("[*Gallery.ZipFile*]", galleryArchiveFilename);

      // Unlike order.htm, File.WriteAllText without an encoding writes UTF-8 with no byte-order
      // mark.
      File.WriteAllText(outputFilePath_GalleryXml, outputStr_GalleryXml);

      var outputFilePath_SettingsXml = Path.Combine(outputDirAbsolute, "settings.xml");
      var outputStr_SettingsXml = Template_SettingsXml.Replace("[*Gallery.HttpServerHostname*]",
                                                               ApplicationSettings.State.HttpServerHostname);

      File.WriteAllText(outputFilePath_SettingsXml, outputStr_SettingsXml);
    }

    public string Url { get; set; }
    public string Title { get; set; }
    public string Caption { get; set; }

    public ImageDetailsCollection Images { get; private set; }

    public int GalleryImagesCount { get; private set; }

    public int GalleryPageCount { get; private set; }

    public int GalleryPageSize { get; private set; }

    public string GalleryBaseDirectory { get; private set; }

    /// <summary>
    /// The setter throws ArgumentNullException for null or empty text and ArgumentException for a
    /// folder that does not exist. Assigning the current value returns before the existence check.
    /// </summary>
    public string TemplatesDirectory
    {
      get { return _templatesDirectory; }
      private set
      {
        if (string.IsNullOrEmpty(value))
        {
          throw new ArgumentNullException("value", "Templates Directory must be defined");
        }
        if (_templatesDirectory == value)
        {
          return;
        }
        if (!Directory.Exists(value))
        {
          throw new ArgumentException(string.Format("Templates directory \"{0}\" does not exist", value));
        }
        _templatesDirectory = value;
      }
    }

    public GalleryPagesCollection Pages { get; private set; }

    /// <summary>
    /// Reads the whole file as text. A missing template throws from File.ReadAllText and so fails
    /// the constructor.
    /// </summary>
    private string LoadTemplate(string templateFilename)
    {
      return File.ReadAllText(Path.Combine(TemplatesDirectory, templateFilename));
    }

    public string Template_SettingsXml { get; private set; }
    public string Template_GalleryXml { get; private set; }

    public string Template_Page_Order { get; private set; }
    public string Template_Page_Gallery { get; private set; }
    public string Template_Page_Image { get; private set; }

    public string Template_Element_Image_Nav_NextPage { get; private set; }
    public string Template_Element_Image_Nav_PrevPage { get; private set; }
    public string Template_Element_Image_Img_Landscape { get; private set; }
    public string Template_Element_Image_Img_Portrait { get; private set; }

    public string Template_Element_Gallery_Nav_Pager_Item { get; private set; }
    public string Template_Element_Gallery_Nav_NextPage { get; private set; }
    public string Template_Element_Gallery_Nav_PrevPage { get; private set; }
    public string Template_Element_Gallery_Thumbnail { get; private set; }

    public string Template_Element_Nav_LanguageSelector { get; private set; }

    public static readonly string Property_Title = "Title";
    public static readonly string Property_Caption = "Caption";
    public static readonly string Property_Url = "Url";
    public static readonly string Property_LastUpdatedDate = "LastUpdatedDate";
    public static readonly string Property_LastUpdatedTime = "LastUpdatedTime";

    /// <summary>
    /// ProcessTokens replaces tokens in this order. Every entry has a matching case in GetProperty,
    /// because the Property_ values equal the C_Property_ constants.
    /// </summary>
    public static readonly string[] PropertyNames = new[]
    {
      Property_Url,
      Property_Title,
      Property_Caption,
      C_Property_PagesCount,
      Property_LastUpdatedDate,
      Property_LastUpdatedTime
    };

    /// <summary>
    /// Switch case labels need compile-time constants, so GetProperty matches on these const copies
    /// rather than on the static readonly fields above.
    /// </summary>
    private const string C_Property_Title = "Title";
    private const string C_Property_Caption = "Caption";
    private const string C_Property_Url = "Url";
    private const string C_Property_PagesCount = "PagesCount";
    private const string C_Property_LastUpdatedDate = "LastUpdatedDate";
    private const string C_Property_LastUpdatedTime = "LastUpdatedTime";

    /// <summary>
    /// Unknown names throw ArgumentOutOfRangeException. Date and time use the current culture, so
    /// month names and the AM/PM designator vary by culture.
    /// </summary>
    public string GetProperty(string propertyName)
    {
      switch (propertyName)
      {
        case C_Property_Caption:
          return Caption;
        case C_Property_Title:
          return Title;
        case C_Property_Url:
          return Url;
        case C_Property_PagesCount:
          return Pages.Count.ToString();
        case C_Property_LastUpdatedDate:
          return LastUpdatedTime.ToString("d MMM yyyy");
        case C_Property_LastUpdatedTime:
          return LastUpdatedTime.ToString("h:mmtt");
      }
      throw new ArgumentOutOfRangeException("propertyName", string.Format("Property \"{0}\" not found in Image", propertyName));
    }

    /// <summary>
    /// Replaces each [*tokenBase.Name*] token for the names in PropertyNames; with tokenBase
    /// "Gallery", [*Gallery.Title*] becomes Title. A null Caption or Title makes string.Replace
    /// remove the token.
    /// </summary>
    public string ProcessTokens(string template, string tokenBase)
    {
      foreach (var propertyName in PropertyNames)
      {
        var tokenName = "[*" + tokenBase + "." + propertyName + "*]";
        template = template.Replace(tokenName, GetProperty(propertyName));
      }
      return template;
    }

    private string _templatesDirectory;
    private DateTime _lastUpdatedTime;
    private string _serial;
    private ImageCollection _imageCollection;
  }
}
