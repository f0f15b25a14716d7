/*
 * Converts between long values and digit strings over a character set, where each character's
 * index is its digit value and the set's length is the radix. Decode reverses Encode, and
 * GetRandomNumber draws digits from one shared Random.
 */
using System;
using System.Text;

namespace Priveria.Extensions.System.NumberSystems
{
    /// <summary>
    /// Positional numbers in a base given by a character set, whose first character is zero.
    /// </summary>
    public static class NumberSystemConverter
    {
        private static readonly Random RandomGenerator = new Random();

        /// <summary>
        /// Encodes a non-negative value, most significant digit first, with no padding.
        /// </summary>
        public static string Encode(char[] charSet, long value)
        {
            long radix = charSet.Length;
            var result = new StringBuilder();
            // The do-while runs at least once, so zero encodes as the single digit charSet[0].
            do
            {
                // For example, with base 16 and value 255, two passes each give 15, so the result
                // is "FF".
                result.Insert(0, charSet[value % radix]);
                value /= radix;
            }
            while (value > 0);
            return result.ToString();
        }

        public static long Decode(char[] charSet, string value)
        {
            long result = 0;
            foreach (char c in value)
            {
                int digit = Array.IndexOf(charSet, c);
                if (digit < 0)
                    throw new FormatException(string.Format("'{0}' is not a digit of this number system.", c));
                // Decoding "FF" in base 16 gives 15 * 16 + 15 = 255.
                result = result * charSet.Length + digit;
            }
            return result;
        }

        public static string GetRandomNumber(char[] charSet, int digits)
        {
            var result = new char[digits];
            // Random is not thread-safe, so concurrent callers take turns on the shared instance.
            lock (RandomGenerator)
            {
                for (int i = 0; i < digits; i++)
                    result[i] = charSet[RandomGenerator.Next(charSet.Length)];
            }
            return new string(result);
        }
    }
}
