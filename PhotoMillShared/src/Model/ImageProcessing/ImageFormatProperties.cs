using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Priveria.PhotoMill.Model.Gallery;
using Priveria.PhotoMill.Model.ImageCollections;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
	/// <summary>Represents properties of an image format produced by the gallery engine.</summary>
    public sealed class ImageFormatProperties
    {
		/// <summary>The format name property key.</summary>
	    public static readonly string Property_FormatName = "FormatName";
		/// <summary>The relative URL property key.</summary>
	    public static readonly string Property_RelativeUrl = "Url";
		/// <summary>The relative page URL property key.</summary>
	    public static readonly string Property_RelativePageUrl = "PageUrl";
		/// <summary>The filename property key.</summary>
	    public static readonly string Property_Filename = "Filename";
		/// <summary>The width property key.</summary>
	    public static readonly string Property_Width = "Width";
		/// <summary>The height property key.</summary>
	    public static readonly string Property_Height = "Height";
		/// <summary>The title property key.</summary>
	    public static readonly string Property_Title = "Title";
		/// <summary>The caption property key.</summary>
	    public static readonly string Property_Caption = "Caption";
		/// <summary>The time taken in hh:mm formatted property key.</summary>
	    public static readonly string Property_TimeTakenHHMM = "TimeTakenHHMM";
		/// <summary>The time taken in hh:mm:ss formatted property key.</summary>
	    public static readonly string Property_TimeTakenHHMMSS = "TimeTakenHHMMSS";
		/// <summary>The date taken property key.</summary>
	    public static readonly string Property_DateTaken = "DateTaken";
        /// <summary>A list of property names. This is kept up to date manually. New properties must be added in the correct section.</summary>
        public static readonly String[] PropertyNames = {  Property_FormatName,
                                                            Property_RelativeUrl,
                                                            Property_RelativePageUrl,
                                                            Property_Filename,
                                                            Property_Width,
                                                            Property_Height,
                                                            Property_Title,
                                                            Property_Caption,
                                                            Property_TimeTakenHHMM,
                                                            Property_TimeTakenHHMMSS,
                                                            Property_DateTaken
                                                        };
        /// <summary>For internal usage, where _formatName stores the name of the image format.</summary>
        private string _formatName;
		/// <summary>The element formatted navigation image HTML code.</summary>
	    private string _elementNavNextImageHtml;
		/// <summary>The element formatted navigation previous image HTML code.</summary>
	    private string _elementNavPrevImageHtml;
		/// <summary>The page HTML.</summary>
	    private string _pageHtml;

		/// <summary>Initializes a new instance of the <see cref="ImageFormatProperties" /> class.</summary>
		/// <param name="formatName">Name of the format.</param>
		public ImageFormatProperties( string formatName )
		{
            // Properties must exist before FormatName is set, because the FormatName setter writes
            // into it.
            Properties = new Dictionary<string, string>(10);
			FormatName = formatName;
		}

        /// <summary>Initializes a new instance of the <see cref="ImageFormatProperties" /> class.</summary>
        /// <param name="formatName">Name of the format.</param>
        /// <param name="collection">The image collection to generate this image format for.</param>
        /// <param name="sourceImage">The source image from which this format is generated.</param>
        /// <param name="imageFormat">The image format which describes the parameters this image format was generated to conform to.</param>
        /// <param name="imageFormatFilePath">The full path to the file this image format was generated as.</param>
        /// <param name="relativeFileUrl">The relative URL to the image file.</param>
        public ImageFormatProperties( string formatName, ImageCollection collection, ImageCollectionImage sourceImage, ImageProcessingJobArguments imageFormat, string imageFormatFilePath, string relativeFileUrl ) : this( formatName )
        {
            // FileShare.Read lets other readers open the generated image while its size is read.
            using ( var fs = new FileStream( imageFormatFilePath, FileMode.Open, FileAccess.Read, FileShare.Read ) )
            {
                // BitmapCacheOption.None only decodes what is asked for, and the frame's pixel
                // size is read before the stream is disposed.
                var imageDecoder = BitmapDecoder.Create( fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None );
                var frame = imageDecoder.Frames[ 0 ];
                var imageName = Path.GetFileNameWithoutExtension( sourceImage.FilePath );

                //Static properties
                Properties[ Property_Title ] = Path.GetFileNameWithoutExtension( sourceImage.FilePath );
                Properties[ Property_Width ] = frame.PixelWidth.ToString( CultureInfo.InvariantCulture );
                Properties[ Property_Height ] = frame.PixelHeight.ToString( CultureInfo.InvariantCulture );

                //URL is known now
                Properties[ Property_RelativeUrl ] = relativeFileUrl;

                //Page URL depends on format settings being loaded
                string filename;
                if ( imageFormat.GalleryGeneratePage )
                {
                    // Example: format "Large" and source "IMG_01.jpg" give
                    // "image_Large_IMG_01.htm", written in the gallery output folder and linked by
                    // file name only.
                    filename = "image_" + imageFormat.GalleryFormatName + "_" + imageName + ".htm";
                    PagePath = Path.Combine( collection.GalleryOutputDirectory, filename );
                    Properties[ Property_RelativePageUrl ] = filename;
                }
                else
                {
                    PagePath = null;
                    // A null page URL makes GenerateHtml produce an empty page, and SavePageHtml
                    // then writes nothing.
                    Properties[ Property_RelativePageUrl ] = null;
                }

                string timeTakenHHMM = "", timeTakenHHMMSS = "", dateTaken = "";
                // DateTime.MinValue stands for no capture date, so all three date fields stay as
                // empty strings and their tokens are replaced with nothing.
                if ( sourceImage.ImageDateTaken > DateTime.MinValue )
                {
                    // These patterns use the current culture, so AM/PM markers and month names
                    // follow the machine's locale.
                    timeTakenHHMM = sourceImage.ImageDateTaken.ToString( "h:mm tt" );
                    timeTakenHHMMSS = sourceImage.ImageDateTaken.ToString( "h:mm:ss tt" );
                    dateTaken = sourceImage.ImageDateTaken.ToString( "d MMM yyyy" );
                }
                Properties[ Property_TimeTakenHHMM ] = timeTakenHHMM;
                Properties[ Property_TimeTakenHHMMSS ] = timeTakenHHMMSS;
                Properties[ Property_DateTaken ] = dateTaken;
                Properties[Property_Caption] = "(c) Sample Studio";
                Properties[ Property_Filename ] = imageName + ".jpg";
            }
        }

        /// <summary>Gets or sets the name of the format.</summary>
        /// <value>The name of the format.</value>
        public string FormatName
        {
            get { return _formatName; }
            private set
            {
                _formatName = value;
                Properties[Property_FormatName] = value;
            }
        }

        /// <summary>Gets or sets the page URL.</summary>
        /// <value>The page URL.</value>
        public String PageUrl
        {
            get { return Properties[Property_RelativePageUrl]; }
            set { Properties[Property_RelativePageUrl] = value; }
        }
        /// <summary>Gets or sets the width.</summary>
        /// <value>The width.</value>
        public int Width
        {
            get 
            {
                int n = 0;
                // An unparseable or missing value reads as 0 and does not throw; a missing key
                // still throws when indexed.
                int.TryParse( Properties[ Property_Width ], out n );
                return n; 
            }
            set { Properties[ Property_Width ] = value.ToString( CultureInfo.InvariantCulture ); }
        }
        /// <summary>Gets or sets the height.</summary>
        /// <value>The height.</value>
        public int Height
        {
            get
            {
                int n = 0;
                int.TryParse( Properties[ Property_Height ], out n );
                return n;
            }
            set { Properties[ Property_Height ] = value.ToString( CultureInfo.InvariantCulture ); }
        }
		/// <summary>Gets or sets the path to where the page will be saved.</summary>
		/// <value>The page path.</value>
        public string PagePath { get; set; }

		/// <summary>Gets the gallery.</summary>
		/// <value>The gallery.</value>
        public Model.Gallery.Gallery Gallery { get { return ( GalleryPage == null ) ? null : GalleryPage.Gallery; } }
		/// <summary>Gets or sets the gallery page.</summary>
		/// <value>The gallery page.</value>
        public Model.Gallery.GalleryPage GalleryPage { get; set; }
		/// <summary>Gets or sets the image.</summary>
		/// <value>The image.</value>
        public ImageDetails Image { get; set; }
        /// <summary>Holds the dictionary of format properties, keyed by property name.</summary>
        public Dictionary<string, string> Properties { get; private set; }
		/// <summary>Gets or sets the element formatted navigation image HTML code.</summary>
		/// <value>The element nav next image HTML.</value>
	    public string ElementNavNextImageHtml
	    {
		    // Reading either nav property can run GenerateHtml; GenerateHtml itself reads them on
		    // the other formats of the same image.
		    get { if ( _elementNavNextImageHtml == null ) GenerateHtml(); return _elementNavNextImageHtml; } set { _elementNavNextImageHtml = value; }
	    }
		/// <summary>Gets or sets the element formatted previous navigation image HTML code.</summary>
		/// <value>The element nav prev image HTML.</value>
	    public string ElementNavPrevImageHtml
	    {
		    get { if ( _elementNavPrevImageHtml == null ) GenerateHtml(); return _elementNavPrevImageHtml; } set { _elementNavPrevImageHtml = value; }
	    }
		/// <summary>Gets the page HTML.</summary>
		/// <value>The page HTML.</value>
	    public string PageHtml
	    {
		    get { if ( _pageHtml == null ) GenerateHtml(); return _pageHtml; } private set { _pageHtml = value; }
	    }

		/// <summary>Generates the HTML.</summary>
		/// <returns></returns>
	    public bool GenerateHtml()
	    {
			// An empty PageUrl sets PageHtml to "" and not null, so later reads do not generate
			// again.
			if ( string.IsNullOrEmpty( PageUrl ) )
		    {
				PageHtml = "";
				return false; //Not an error, just shouldn't have a page.
		    }

		    //Create the page from the gallery page template
			string pageTemplate = this.Gallery.Template_Page_Image;
		    ImageDetails prevImage = Image.PreviousImage;
		    ImageDetails nextImage = Image.NextImage;
			//Generate navigation button HTML
			string elementNavPrevImageHtml = prevImage != null ? this.Gallery.Template_Element_Image_Nav_PrevPage : "";
			string elementNavNextImageHtml = nextImage != null ? this.Gallery.Template_Element_Image_Nav_NextPage : "";
			//Process tokens for the main image
			if ( Height > Width )
			{
				pageTemplate = pageTemplate.Replace( "[*Image.CurrentFormat.Image*]", this.Gallery.Template_Element_Image_Img_Portrait );
			}
			else
			{
				pageTemplate = pageTemplate.Replace( "[*Image.CurrentFormat.Image*]", this.Gallery.Template_Element_Image_Img_Landscape );
			}
			// Each format of this image fills the page, and the same format name is looked up on
			// the neighbouring images; a neighbour lacking that format makes the indexer fail.
			for( int i = 0 ; i < Image.Count ; i++ )
	        {
				var imageFormat = Image[i];
		        string tokenImageBase = "Image." + imageFormat.FormatName;
				//Image base tokens
				pageTemplate = imageFormat.ProcessTokens( pageTemplate, tokenImageBase );
				//Previous page/image tokens
				if ( prevImage != null )
				{
					var imagePrevFormat = prevImage[imageFormat.FormatName];
					string tokenPrevImageBase = "Image.PrevImage." + imagePrevFormat.FormatName;
					elementNavPrevImageHtml = imagePrevFormat.ProcessTokens( elementNavPrevImageHtml, tokenPrevImageBase );
				}
				//Next page/image tokens
				if ( nextImage != null )
				{
					var imageNextFormat = nextImage[imageFormat.FormatName];
					string tokenNextImageBase = "Image.NextImage." + imageNextFormat.FormatName;
					elementNavNextImageHtml = imageNextFormat.ProcessTokens( elementNavNextImageHtml, tokenNextImageBase );
				}
			}


			//Process Image tokens first, as these aren't allowed to contain additional tokens
			//Process it generally
			if ( !string.IsNullOrEmpty( elementNavNextImageHtml ) )
				elementNavNextImageHtml = Image.ProcessTokens( elementNavNextImageHtml, "Image", false );
			if ( !string.IsNullOrEmpty( elementNavPrevImageHtml ) )
				elementNavPrevImageHtml = Image.ProcessTokens( elementNavPrevImageHtml, "Image", false );
			// The general Image tokens are run after the per-format tokens, so the more specific
			// tokens are replaced first.
			pageTemplate = Image.ProcessTokens( pageTemplate, "Image", false );
			//Process page tokens after Image tokens - such as page info tokens like pagination
			if ( !string.IsNullOrEmpty( elementNavNextImageHtml ) )
				elementNavNextImageHtml = GalleryPage.ProcessTokens( elementNavNextImageHtml, "Image.GalleryPage" );
			if ( !string.IsNullOrEmpty( elementNavPrevImageHtml ) )
				elementNavPrevImageHtml = GalleryPage.ProcessTokens( elementNavPrevImageHtml, "Image.GalleryPage" );
			// GalleryPage tokens come last because the Image substitutions can put page tokens
			// such as pagination into the text.
			pageTemplate = GalleryPage.ProcessTokens( pageTemplate, "Image.GalleryPage" );

			//Set class navigation vars
			ElementNavNextImageHtml = elementNavNextImageHtml;
			ElementNavPrevImageHtml = elementNavPrevImageHtml;
		    //Another last update for tokens
			//These are side-effects of image priority ordering and tokens being processed before nav html is generated
		    for ( int i = 0 ; i < Image.Count ; i++ )
		    {
			    var imageFormat = Image[i];
			    string tokenImageBase = "Image." + imageFormat.FormatName;

				pageTemplate = pageTemplate.Replace( "[*" + tokenImageBase + ".NavPrevImage*]", imageFormat.ElementNavPrevImageHtml );
				pageTemplate = pageTemplate.Replace( "[*" + tokenImageBase + ".NavNextImage*]", imageFormat.ElementNavNextImageHtml );
		    }

			//And now modify the base format
			pageTemplate = pageTemplate.Replace( "[*Image.CurrentFormat.NavPrevImage*]", ElementNavPrevImageHtml );
			pageTemplate = pageTemplate.Replace( "[*Image.CurrentFormat.NavNextImage*]", ElementNavNextImageHtml );

			//And the generic navigation
			pageTemplate = pageTemplate.Replace( "[*Nav.LanguageSelector*]", this.Gallery.Template_Element_Nav_LanguageSelector );

			PageHtml = pageTemplate;
		    return true;
	    }

		/// <summary>Saves the page HTML.</summary>
		public bool SavePageHtml()
		{
			// An empty PageHtml may have been built already with no page to write, so GenerateHtml
			// is tried again and a false result skips writing.
			if ( string.IsNullOrEmpty( PageHtml ) && !GenerateHtml() )
			{
				return false;
			}
			// PagePath is null when no page was requested; this is reached only when GenerateHtml
			// returned true.
			File.WriteAllText( PagePath, PageHtml, Encoding.UTF8 );
			return true;
		}

		/// <summary>Processes the tokens in this image format against the given page content.</summary>
		/// <param name="template">The page HTML.</param>
		/// <param name="tokenBase">The token base.</param>
		/// <returns></returns>
	    public string ProcessTokens( string template, string tokenBase )
	    {
		    foreach ( String propertyName in PropertyNames )
		    {
			    string token = "[*" + tokenBase + "." + propertyName + "*]";
			    // Only names in PropertyNames are replaced, and each must exist in Properties or
			    // the indexer throws; a null value removes the token from the text.
			    template = template.Replace( token, Properties[propertyName] );
		    }
		    return template;
	    }
    }
}
