using System;
using System.Net.Mail;

namespace Priveria.Extensions.System.Net
{
    public static class EmailExtensions
    {
        /// <summary>
        /// Checks the form of an address, with no network lookup; strict refuses a display
        /// name around the address.
        /// </summary>
        public static bool IsValidEmailAddress(this string value, bool strict)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            try
            {
                var address = new MailAddress(value);
                return !strict || (address.Address == value.Trim() && address.Host.Contains("."));
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
