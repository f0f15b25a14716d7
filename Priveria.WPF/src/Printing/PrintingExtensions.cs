using System.Printing;

namespace Priveria.WPF.Printing
{
    public static class PrintingExtensions
    {
        /// <summary>
        /// The media size's name, or its size in millimetres when it has none.
        /// </summary>
        public static string GetFriendlyName(PageMediaSize size)
        {
            if (size.PageMediaSizeName.HasValue)
                return size.PageMediaSizeName.Value.ToString();
            return string.Format("{0:N0}mm x {1:N0}mm", size.Width / PageMediaDescription.C_DPI * 25.4, size.Height / PageMediaDescription.C_DPI * 25.4);
        }
    }
}
