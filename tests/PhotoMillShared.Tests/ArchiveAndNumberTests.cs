/*
 * Tests that a gallery folder zips without a folder it is told to leave out, that the order and
 * photo number systems turn numbers into strings and back, that a date rounds down within its
 * block, and that an unreadable order number is refused. The tests stand alone. Only the zip test
 * touches the disk, and it works in a temporary folder that finally deletes.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Priveria.PhotoMill.Model.ImageProcessing;
using Priveria.PhotoMill.NumberSystems;
using Priveria.PhotoMill.Zip;
using Xunit;

namespace PhotoMillShared.Tests
{
    public class ArchiveAndNumberTests
    {
        [Fact]
        public void AGalleryFolderIsZippedWithoutItsExcludedFolder()
        {
            string gallery = Path.Combine(Path.GetTempPath(), "photomill-gallery-" + Guid.NewGuid().ToString("N"));
            try
            {
                string download = Path.Combine(gallery, "download");
                Directory.CreateDirectory(Path.Combine(gallery, "Thumbnails"));
                Directory.CreateDirectory(download);
                File.WriteAllText(Path.Combine(gallery, "index.htm"), "<html></html>");
                File.WriteAllText(Path.Combine(gallery, "Thumbnails", "A1.jpg"), "jpeg");
                File.WriteAllText(Path.Combine(download, "old.zip"), "zip");

                string zipPath = Path.Combine(download, "gallery_1.zip");
                // The zip is written inside the excluded download folder, so leaving that folder
                // out keeps both old.zip and the new archive out of its own entries.
                ZipFileHelper.Create(zipPath, "", gallery, new[] { download });

                using (var zip = new ZipFile(zipPath))
                {
                    // Entry names use '/' separators. Ordinal sorting puts "Thumbnails/A1.jpg"
                    // first because 'T' comes before lowercase 'i'. The exact match also means the
                    // archive holds no separate entries for folders.
                    var names = zip.Cast<ZipEntry>().Select(entry => entry.Name).OrderBy(name => name, StringComparer.Ordinal).ToArray();
                    Assert.Equal(new[] { "Thumbnails/A1.jpg", "index.htm" }, names);
                }
            }
            finally
            {
                Directory.Delete(gallery, true);
            }
        }

        [Theory]
        [InlineData(0L)]
        [InlineData(30L)]
        [InlineData(31L)]
        [InlineData(123456789L)]
        public void PhotoAndOrderNumbersSurviveARoundTrip(long value)
        {
            // The values cover zero, the largest one-character value, the smallest two-character
            // one and a many-digit value, for both systems.
            Assert.Equal(value, OrderNumberSystem.Decode(OrderNumberSystem.Encode(value)));
            Assert.Equal(value, PhotoNumberSystem.Decode(PhotoNumberSystem.Encode(value)));
        }

        [Fact]
        public void OrderNumbersPutTheMostSignificantDigitFirst()
        {
            // 31 becoming "10" shows a carry into a second place with the high place first, while
            // 30 still fits in one character.
            Assert.Equal("10", OrderNumberSystem.Encode(31));
            Assert.Equal("Y", OrderNumberSystem.Encode(30));
        }

        [Fact]
        public void ADateRoundsDownToTheFirstMonthAndDayOfItsBlock()
        {
            Assert.Equal(new DateTime(2026, 1, 1), ImageDetails.RoundDateTime(new DateTime(2026, 1, 1), 1, 3, 2, 1, 1));
            // With the same five arguments, 1 January is already at the start of its block and
            // stays, while 4 June rounds down to 3 April.
            Assert.Equal(new DateTime(2026, 4, 3), ImageDetails.RoundDateTime(new DateTime(2026, 6, 4), 1, 3, 2, 1, 1));
        }

        [Fact]
        public void ANumberWithACharacterOutsideTheAlphabetIsRefused()
        {
            // Decode throws FormatException on a string it can't read rather than returning a
            // number.
            Assert.Throws<FormatException>(() => OrderNumberSystem.Decode("PX1O"));
        }
    }
}
