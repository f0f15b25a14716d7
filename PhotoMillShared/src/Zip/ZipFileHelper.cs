using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Linq;

namespace Priveria.PhotoMill.Zip
{
    /// <summary>
    /// Implementation of Zip methods helper from SharpZipLib example
    /// </summary>
    public static class ZipFileHelper
    {
        public static void Create(string outPathname, string password, string folderName, string[] excludedFolders = null)
        {

            FileStream fsOut = File.Create(outPathname);
            ZipOutputStream zipStream = new ZipOutputStream(fsOut);

            zipStream.SetLevel(3); //0-9, 9 being the highest level of compression
            zipStream.Password = password;  // optional. Null is the same as not setting. Required if using AES.

            // This setting will strip the leading part of the folder path in the entries, to
            // make the entries relative to the starting folder.
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);

            try
            {
                CompressFolder(folderName, zipStream, folderOffset, excludedFolders);
            }
            catch
            {
                // An archive that cannot be completed is closed and removed, not left half-written.
                fsOut.Dispose();
                File.Delete(outPathname);
                throw;
            }

            zipStream.IsStreamOwner = true;
            zipStream.Close();
        }

        private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, string[] excludedFolders)
        {
            string[] files = Directory.GetFiles(path);

            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);

                string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity

                // Setting the size permits the zip to be unpacked by older extractors
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // The "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }

            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                if (excludedFolders != null && excludedFolders.Contains(folder)) continue;
                CompressFolder(folder, zipStream, folderOffset, excludedFolders);
            }
        }
    }
}
