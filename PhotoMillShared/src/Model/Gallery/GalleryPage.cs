using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using Priveria.PhotoMill.Model.ImageProcessing;

namespace Priveria.PhotoMill.Model.Gallery
{
	/// <summary>
	/// One page of a paged HTML gallery; its index fixes the file name, title and position among
	/// its sibling pages.
	/// </summary>
	public sealed class GalleryPage
	{
		public GalleryPage(Gallery gallery, int index)
		{
			// Gallery must be set before Index, because the Index setter reads
			// Gallery.GalleryBaseDirectory.
			Gallery = gallery;
			Index = index;
			// Index is zero-based but the title is one-based, so index 0 of 3 pages reads "Page 1
			// of 3".
			Title = string.Format("Page {0} of {1}", Index+1, Gallery.GalleryPageCount);
		}

		public Gallery Gallery { get; private set; }

		private int _index;

		public int Index {
			get { return _index; }
			private set
			{
				_index = value;
				// The first page is index.htm and later pages carry their one-based number, so
				// index 2 becomes index_3.htm and no index_1.htm is ever produced.
				var filename = value > 0
					? string.Concat("index_", (value+1).ToString(CultureInfo.InvariantCulture), ".htm")
					: "index.htm";
				Url = filename;
				PagePath = Path.Combine(Gallery.GalleryBaseDirectory, filename);
			}
		}

		public string PagePath { get; private set; }

		public string Url { get; set; }
		public string Title { get; set; }
		public string Caption { get; set; }

		public ImageDetails FirstImage { get; set; }
		public ImageDetails LastImage { get; set; }

		public GalleryPage PreviousGalleryPage { get { return GetGalleryPage(Index - 1); } }
		public GalleryPage NextGalleryPage { get { return GetGalleryPage(Index + 1); } }

		/// <summary>
		/// Returns null for a missing gallery or an index outside Pages, which is how the first and
		/// last pages get no previous or next link.
		/// </summary>
		private GalleryPage GetGalleryPage(int index)
		{
			if (Gallery == null) return null;
			if (index < 0 || index > Gallery.Pages.Count - 1) return null;
			return Gallery.Pages[index];
		}

		public string PageHtml { get; set; }
		public string ElementNavNextPageHtml { get; set; }
		public string ElementNavPrevPageHtml { get; set; }

		/// <summary>
		/// The first and last image tokens are replaced before the page's own tokens, so the longer
		/// GalleryPage.FirstImage tokens are consumed before the shorter GalleryPage tokens are
		/// processed.
		/// </summary>
		public string GetElementPagerItemHtml(bool isCurrent)
		{
			var html = Gallery.Template_Element_Gallery_Nav_Pager_Item;
			if (FirstImage != null) html = FirstImage.ProcessTokens(html, "GalleryPage.FirstImage", true);
			if (LastImage != null) html = LastImage.ProcessTokens(html, "GalleryPage.LastImage", true);
			
			html = ProcessTokens(html, "GalleryPage");

			// The leading space lets the class be appended to an existing class attribute in the
			// template.
			html = html.Replace("[*PagerItem.Class*]", isCurrent ? " pager-item-current" : "");

			return html;
		}

		/// <summary>
		/// Consumes images from startIndex for as long as they belong to this page, and returns the
		/// index of the first image not consumed so the caller can pass it to the next page.
		/// </summary>
		public int SaveHtml(ImageDetailsCollection images, int startIndex, Action<int, int> progressUpdateDelegate=null)
		{
			var index = startIndex;
			var imageCount = images.Count;
			var template = Gallery.Template_Page_Gallery;
			var previousPage = PreviousGalleryPage;
			var nextPage = NextGalleryPage;
			var prevPageHtml = previousPage == null ? "" : Gallery.Template_Element_Gallery_Nav_PrevPage;
			var nextPageHtml = nextPage == null ? "" : Gallery.Template_Element_Gallery_Nav_NextPage;
				
			var sb = new StringBuilder();
			
			while (index < imageCount)
			{
				var image = images[index];
				// Images are expected to be grouped by page in order; the loop stops at the first
				// image that belongs to another page.
				if (image.GalleryPage != this) break;

				// We can generate the image html and also save the individual image pages while we are here
				for (var i = 0; i < image.Count; i++)
				{
					var format = image[i];
					format.SavePageHtml();
				}
				sb.AppendLine(image.ThumbnailHtml);
				index++;

				// Reports the running count of consumed images against the total count of the
				// whole collection, not of this page.
				if (progressUpdateDelegate != null) progressUpdateDelegate(index, imageCount);
			}

			// Assign the links to the gallery next/previous pages... to itself

			// this html file will be saved to disk after the Html text is processed (in the same method (this one))
			// don't be confused by the favoring of tokens 'PrevPage' over 'PreviousPage' in code accessing the Gallery object model.
			if (previousPage != null)
			{
				prevPageHtml = previousPage.ProcessTokens(prevPageHtml, "GalleryPage.PrevPage");
				prevPageHtml = ProcessTokens(prevPageHtml, "GalleryPage");
				
				// When both neighbours exist, each link template may also reference the other
				// neighbour's tokens, so both get resolved.
				if (!string.IsNullOrEmpty(nextPageHtml)) nextPageHtml = previousPage.ProcessTokens(nextPageHtml, "GalleryPage.PrevPage");
			}
			if (nextPage != null) 
			{
				nextPageHtml = nextPage.ProcessTokens(nextPageHtml, "GalleryPage.NextPage");
				nextPageHtml = ProcessTokens(nextPageHtml, "GalleryPage");
				
				if (!string.IsNullOrEmpty(prevPageHtml)) prevPageHtml = nextPage.ProcessTokens(prevPageHtml, "GalleryPage.NextPage");
			}
			ElementNavNextPageHtml = nextPageHtml;
			ElementNavPrevPageHtml = prevPageHtml;
			
			// The order of these replacements matters since the thumbnail HTML (the smallest replacements)
			// may very well include tokens for replacement
			template = template.Replace("[*GalleryPage.NavPrevPage*]", prevPageHtml);
			template = template.Replace("[*GalleryPage.NavNextPage*]", nextPageHtml);
			template = template.Replace("[*GalleryPage.Thumbnails*]", sb.ToString());
			template = template.Replace("[*GalleryPage.PageNumber*]", (Index + 1).ToString());

			// Pass through Gallery tokens
			// because they may interfere with tokens on the child (GalleryPage) or child-child (ImageFormat) objects
			template = template.Replace("[*Nav.LanguageSelector*]", Gallery.Template_Element_Nav_LanguageSelector);

			
			// Now the the children tokens are processed, do the parents
			template = ProcessTokens(template, "GalleryPage");
			// Gallery tokens go last, so page-level tokens sharing a prefix are replaced first.
			template = Gallery.ProcessTokens(template, "Gallery");
			
			
			// Each GalleryPage (and therefore each HTML gallery page) has information about all other
			// pages of the gallery.
			var pagerBuilder = new StringBuilder();
			// Every page is rendered into the pager, and the current page is marked by reference
			// equality.
			for (var pagerIndex = 0; pagerIndex < Gallery.GalleryPageCount; pagerIndex++)
			{
				var galleryPage = Gallery.Pages[pagerIndex];
				pagerBuilder.AppendLine(galleryPage.GetElementPagerItemHtml(galleryPage == this));
			}
			// The pager is inserted after token processing, so its already-resolved items are not
			// processed a second time.
			template = template.Replace("[*GalleryPage.Pager*]", pagerBuilder.ToString());
			
			
			// cache the html
			PageHtml = template;
			
			// save it to the disk
			File.WriteAllText(PagePath, PageHtml, Encoding.UTF8);
			
			// If the first image does not belong to this page, nothing is consumed and startIndex
			// is returned unchanged.
			return index;
		}

		public static readonly string Property_Title = "Title";
		public static readonly string Property_Caption = "Caption";
		public static readonly string Property_Url = "Url";
		
		private const string C_Property_Title = "Title";
		private const string C_Property_Caption = "Caption";
		private const string C_Property_Url = "Url";
		private const string C_Property_PageNumber = "PageNumber";
		
		public static readonly string[] PropertyNames = new[] { C_Property_Url, C_Property_Title, C_Property_Caption, C_Property_PageNumber };

		public string GetProperty(string propertyName)
		{
			switch (propertyName)
			{
				case C_Property_Caption: return Caption;
				case C_Property_Title: return Title;
				case C_Property_Url: return Url;
				case C_Property_PageNumber: return (Index + 1).ToString(CultureInfo.InvariantCulture);
			}
			// An unknown name throws, so every entry in PropertyNames must have a case here.
			throw new ArgumentOutOfRangeException("propertyName", string.Format("Property \"{0}\" not found in Image", propertyName));
		}

		public string ProcessTokens(string template, string tokenBase)
		{
			foreach (var propertyName in PropertyNames)
			{
				var token = string.Concat("[*", tokenBase, ".", propertyName, "*]");
				template = template.Replace(token, GetProperty(propertyName));
			}
			return template;
		}
	}
}
