using System.IO;

namespace Priveria.Extensions.System.IO
{
    public static class FileSystem
    {
        /// <summary>
        /// Copies the files of a directory into another, created when missing; throws a
        /// DirectoryNotFoundException when the source does not exist.
        /// </summary>
        public static void DirectoryCopy(string sourceDirectory, string destinationDirectory, bool includeSubDirectories, bool overwrite)
        {
            DirectoryInfo source = new DirectoryInfo(sourceDirectory);
            if (!source.Exists)
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirectory);

            Directory.CreateDirectory(destinationDirectory);
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(destinationDirectory, file.Name), overwrite);

            if (!includeSubDirectories)
                return;
            foreach (DirectoryInfo subDirectory in source.GetDirectories())
                DirectoryCopy(subDirectory.FullName, Path.Combine(destinationDirectory, subDirectory.Name), true, overwrite);
        }
    }
}
