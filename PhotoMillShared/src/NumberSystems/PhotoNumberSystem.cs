/*
 * Encodes and decodes numbers as strings over a fixed 31-character alphabet, and makes random
 * codes of a given length from it. Every method delegates to NumberSystemConverter with the
 * CharArray table.
 */
using Priveria.Extensions.System.NumberSystems;
using Priveria.Extensions.System;

namespace Priveria.PhotoMill.NumberSystems
{
    public static class PhotoNumberSystem 
    {
        /// <summary>
        /// Converts an int into a photo number string
        /// </summary>
        public static string ToPhotoNumber(this int input)
        {
            return NumberSystemConverter.Encode(PhotoNumberSystem.CharArray, input);
        }

        public static string GetRandomNumber(int digits)
        {
            return NumberSystemConverter.GetRandomNumber(CharArray, digits);
        }

        public static string Encode(int input)
        {
            return NumberSystemConverter.Encode(CharArray, input);
        }

        public static string Encode(long input)
        {
            return NumberSystemConverter.Encode(CharArray, input);
        }

        public static long Decode(string input)
        {
            return NumberSystemConverter.Decode(CharArray, input);
        }
        /// <summary>
        /// As a static readonly field it is initialised before any of the methods above can use it.
        /// Decode only accepts strings drawn from this alphabet.
        /// </summary>
        private static readonly char[] CharArray = "ABCDEFGHJKMNPQRTUVWXY0123456789".ToCharArray();
    }
}
