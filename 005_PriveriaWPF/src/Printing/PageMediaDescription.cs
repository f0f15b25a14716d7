using System;
using System.Printing;

namespace Priveria.WPF.Printing
{
    public class PageMediaDescription
    {
        /// <summary>
        /// WPF device-independent units per inch; PageMediaSize width and height are in these
        /// units.
        /// </summary>
        private const double C_DPI = 96;

        public PageMediaDescription()
        {
        }

        public PageMediaDescription(PageMediaSize size)
        {
            Size = size;
            Label = PrintingExtensions.GetFriendlyName(size);
        }

        public string Label { get; set; }

        public string PageSizeDescriptionMM
        {
            get
            {
                double? width = WidthMM;
                double? height = HeightMM;

                // Either dimension missing yields an empty label rather than a partial one.
                if (width==null || height ==null)
                    return "";

                return string.Format("{0:N0}mm x {1:N0}mm", width, height);
            }
        }

        public string PageSizeDescriptionInches
        {
            get
            {
                double? width = WidthInches;
                double? height = HeightInches;

                if (width == null || height == null)
                    return "";

                return string.Format("{0:N1}in x {1:N1}in", width, height);
            }
        }

        /// <summary>
        /// Example: an A4 width of 793.7 units is 793.7 / 96 * 25.4, about 210 mm.
        /// </summary>
        public double? WidthMM => ((double?)(Size?.Width / C_DPI))*25.4;

        /// <summary>
        /// The null test looks at Width, not Height, matching the width-based checks used
        /// elsewhere.
        /// </summary>
        public double? HeightMM => Size?.Width == null ? null : ((double?)(Size.Height / C_DPI)) * 25.4;

        public double? WidthInches => (Size?.Width / C_DPI);
        /// <summary>
        /// Example: 816 units / 96 gives 8.5 in.
        /// </summary>
        public double? HeightInches => Size?.Width == null ? null : (Size.Height / C_DPI);

        public PageMediaSize Size { get; set; }

        public override bool Equals(Object obj)
        {
            var mediaSize = obj as PageMediaDescription;

            if (mediaSize != null)
                return Equals(mediaSize);

            var pageMediaSize = obj as PageMediaSize;

            // Comparing with a raw PageMediaSize checks only the size, never the label.
            return pageMediaSize != null && Equals(pageMediaSize);
        }

        /// <summary>
        /// Label adds to the hash case-sensitively while Equals compares labels ignoring case, so
        /// equal objects can hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (Label != null)
                hash = hash*31 + Label.GetHashCode();

            if (Size != null)
                hash = hash*31 + Size.GetHashCode();

            return hash;
        }

        public bool Equals(PageMediaDescription obj)
        {
            if (obj == null)
                return false;

            // This goes through Equals(object), so a null Size on the other side ends in
            // Equals(PageMediaSize) returning false.
            if (!Equals(obj.Size))
                return false;

            if (String.Compare(Label, obj.Label, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;

            return true;
        }

        public bool Equals(PageMediaSize obj)
        {
            if ((object) obj == null)
                return false;

            // Size must be non-null here; a description built with the parameterless constructor
            // throws on this line.
            if (obj.PageMediaSizeName != Size.PageMediaSizeName)
                return false;

            if (!obj.Width.Equals(Size.Width))
                return false;

            if (!obj.Height.Equals(Size.Height))
                return false;

            return true;
        }

        public bool Equals(PageMediaSizeName name)
        {
            // A description with no size matches only Unknown.
            return Size == null ? name == PageMediaSizeName.Unknown : name == Size.PageMediaSizeName;
        }
    }
}
