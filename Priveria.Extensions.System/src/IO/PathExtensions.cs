using System;
using System.IO;
using System.Linq;

namespace Priveria.Extensions.System.IO
{
    public static class PathExtensions
    {
        /// <summary>
        /// The path of toPath relative to the fromDirectory, never rooted: "" for the directory
        /// itself and ".." segments for a path outside it.
        /// </summary>
        public static string GetRelativePathTo(this string fromDirectory, string toPath)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] fromParts = Path.GetFullPath(fromDirectory).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] toParts = Path.GetFullPath(toPath).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int common = 0;
            while (common < fromParts.Length && common < toParts.Length && string.Equals(fromParts[common], toParts[common], StringComparison.OrdinalIgnoreCase))
                common++;
            var parts = Enumerable.Repeat("..", fromParts.Length - common).Concat(toParts.Skip(common));
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Replaces each character that a file name may not hold with the replacement character.
        /// </summary>
        public static string ToValidFilename(this string value, char replacementChar)
        {
            if (value == null)
                return null;
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalidChars.Contains(c) ? replacementChar : c).ToArray());
        }
    }
}
