/*
 * Describes one printer page size for display and comparison, wrapping a PageMediaSize whose Width
 * and Height are in 1/96-inch units. The MM and Inches properties divide by 96 (and multiply by
 * 25.4 for millimetres), and the two description strings format those values. For example, a width
 * of 793.7 gives 8.27 in, shown as "8.3in", and 210 mm. The Equals overloads let a description
 * match another description, a raw PageMediaSize or a PageMediaSizeName.
 */
using System;
using System.Printing;

namespace Priveria.WPF.Printing
{
    public class PageMediaDescription
    {
        /// <summary>
        /// Device-independent units per inch, the divisor for every size conversion below.
        /// </summary>
        internal const double C_DPI = 96;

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

                // No Size, or a Size without dimensions, yields an empty string rather than a
                // malformed "mm x mm" text.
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
        /// Null propagates through the division and multiplication, so a missing Size or Width
        /// gives null rather than zero.
        /// </summary>
        public double? WidthMM => (Size?.Width / C_DPI)*25.4;

        public double? HeightMM => Size?.Width == null ? null : ((double?)(Size.Height / C_DPI)) * 25.4;

        public double? WidthInches => (Size?.Width / C_DPI);
        public double? HeightInches => Size?.Width == null ? null : (Size.Height / C_DPI);

        public PageMediaSize Size { get; set; }

        /// <summary>
        /// Dispatches on the runtime type, so a description can compare equal to a bare
        /// PageMediaSize. Any other type, or null, returns false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var mediaSize = obj as PageMediaDescription;

            if (mediaSize != null)
                return Equals(mediaSize);

            var pageMediaSize = obj as PageMediaSize;

            return pageMediaSize != null && Equals(pageMediaSize);
        }

        /// <summary>
        /// Label adds to the hash ignoring case, as Equals compares it, and Size by its name,
        /// since PageMediaSize has no value hash of its own, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            if (Label != null)
                hash = hash*31 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(Label);

            if (Size != null)
                hash = hash*31 + Size.PageMediaSizeName.GetHashCode();

            return hash;
        }

        public bool Equals(PageMediaDescription obj)
        {
            if (obj == null)
                return false;

            // Two descriptions without a Size match on size; where only one has a Size,
            // Equals(PageMediaSize) returns false.
            if ((Size != null || obj.Size != null) && !Equals(obj.Size))
                return false;

            if (String.Compare(Label, obj.Label, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;

            return true;
        }

        public bool Equals(PageMediaSize obj)
        {
            // A description built with the parameterless constructor has no Size to match.
            if ((object) obj == null || Size == null)
                return false;

            // The size name, width and height must all match. Width and Height are nullable, so
            // two null dimensions count as equal.
            if (obj.PageMediaSizeName != Size.PageMediaSizeName)
                return false;

            if (!obj.Width.Equals(Size.Width))
                return false;

            if (!obj.Height.Equals(Size.Height))
                return false;

            return true;
        }

        /// <summary>
        /// With no Size, only PageMediaSizeName.Unknown matches.
        /// </summary>
        public bool Equals(PageMediaSizeName name)
        {
            return Size == null ? name == PageMediaSizeName.Unknown : name == Size.PageMediaSizeName;
        }
    }
}
