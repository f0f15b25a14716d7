/*
 * Imports every *.jpg in the settings' input directory into an image collection's catalog folder.
 * DoProcess first records the input directory on the collection and saves it, then walks the
 * images in order. Images the collection already contains are skipped; the others are copied or
 * moved under a name from GetUniqueFilename, rewritten as collection images and registered. A
 * cancellation check at the top of each pass returns the base operation's current result, and a
 * completed run ends with a summary of the skipped and transferred counts.
 */
using System;
using System.IO;
using Priveria.PhotoMill;
using Priveria.PhotoMill.Model;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.OperationsSettings;

namespace Priveria.PhotoKioskGenerator.Operations
{
    public sealed class ImageImportOperation : Operation
    {
        private const string C_LABEL = "Import Images into Collection";

        public ImageImportOperation(OperationController controller, ImageImportOperationSettings settings) : base(controller, C_LABEL, settings)
        {
        }

        public ImageCollection ImageCollection => ImageImportOperationSettings?.ImageCollection;

        public ImageImportOperationSettings ImageImportOperationSettings
        {
            get
            {
                const bool requireType = false;
                return Extensions.System.Converters.CastTo<ImageImportOperationSettings>(OperationSettings, requireType);
            }
        }

        public override bool CanRunMultipleInstances => false;

        protected override OperationResult DoProcess(out string resultMessage)
        {
            // The image list is read before the collection is checked, so the input directory is
            // scanned even when one of the checks below then throws.
            var importMaterials = ImageCollectionImage.GetImages(ImageImportOperationSettings.InputDirectory, ImageClass.SourceImage, "*.jpg");
            var collection = ImageCollection;

            if (collection == null)
            {
                throw new InvalidOperationException("Internal Error: Cannot process Image Import Operation: Operation has not been correctly initialised with a reference to the Image Collection");
            }

            var collectionImages = collection.Images;

            if (collectionImages == null)
            {
                throw new InvalidOperationException("Internal Error: Cannot process Image Import Operation: Image Collection has not been initialised with collection data");
            }

            // When MoveFiles is true, File.Move is used, not File.Copy, so the source files are
            // removed from the input directory.
            var moveFiles = ImageImportOperationSettings.MoveFiles;

            // The collection is saved before any file is transferred, so the recorded input
            // directory persists even if the loop is cancelled or a transfer throws.
            collection.InputDirectory = ImageImportOperationSettings.InputDirectory;
            collection.Save();

            var previouslyImportedImageCount = 0;
            var importFailures = 0;
            var filesCopied = 0;
            var filesMoved = 0;

            for (var imageIndex = 0; imageIndex < importMaterials.Length; imageIndex++)
            {
                // Cancellation is checked only between images. Files already transferred and
                // registered stay in the collection, and the result comes from the base operation
                // rather than from the summary below.
                if (IsFinishingOrFinished)
                {
                    resultMessage = ResultMessage;
                    return Result;
                }

                var image = importMaterials[imageIndex];
                // Progress counts the images started before this one, so with 10 images the first
                // pass reports 0 of 10.
                SetProgress(imageIndex, importMaterials.Length, true);
                SetStateMessage($"Importing image {imageIndex + 1} of {importMaterials.Length}", true);

                var projectFilePath = image.FileImportPath;
                var sourceFilename = Path.GetFileName(projectFilePath);

                // A skipped image is neither renamed nor registered again; it only raises the
                // skipped count.
                if (collectionImages.Contains(image))
                {
                    AppendResultLog("!!! Skipping import of file \"{0}\" because it has previously been imported", new object[] { sourceFilename });
                    previouslyImportedImageCount++;
                    continue;
                }

                // The name is chosen against the catalog folder as it is at this point, since each
                // earlier transfer in this loop has added a file that later names must avoid.
                var targetFilename = GetUniqueFilename(image, collectionImages);
                var destinationPath = Path.Combine(collectionImages.ImageCatalogPath, targetFilename);

                // An exception from File.Move or File.Copy is not caught here, so it ends
                // DoProcess and no further images are processed.
                if (moveFiles)
                {
                    File.Move(projectFilePath, destinationPath);
                    AppendResultLog("File \"{0}\" successfully MOVED into the collection as {1}.", new object[] { sourceFilename, targetFilename });
                    filesMoved++;
                }
                else
                {
                    File.Copy(projectFilePath, destinationPath);
                    AppendResultLog("File \"{0}\" successfully copied into the collection as {1}. The original file ({0}) has been left in its original location.", new object[] { sourceFilename, targetFilename });
                    filesCopied++;
                }
                
                // These fields are set only after the transfer succeeds, so the registered image
                // points at its catalog file and no longer at the input path.
                image.ImageClass = ImageClass.CollectionImage;
                image.FileCollectionName = targetFilename;
                image.FilePath = destinationPath;

                collectionImages.RegisterImage(image);
            }

            SetProgress(100, true);

            // Only the count for the active mode is shown. For example, with 10 files, 3 already
            // imported and copying on, it reports 3 skipped and 7 copied.
            resultMessage = $"Image import complete" +
                            $"\r\n{previouslyImportedImageCount} previously imported images were skipped" +
                            $"\r\n{(moveFiles ? filesMoved : filesCopied)} images {(moveFiles ? "moved" : "copied")} into the collection" +
                            $"\r\n{importFailures} images failed to import";

            AppendResultLog(resultMessage);

            return OperationResult.Success;
        }

        /// <summary>
        /// Builds the name as the capture time as HHmm plus an encoded count of catalog files
        /// already starting with that prefix, e.g. a third 14:05 photo is named from "1405" and the
        /// encoded value of 2. Where a file was removed and that name is taken, the count goes up
        /// until the name is free.
        /// </summary>
        private string GetUniqueFilename(ImageCollectionImage image, ImageCollectionImages collectionImages)
        {
            // A capture time of 14:05 gives the prefix "1405", because the format uses the 24-hour
            // clock. An image whose capture time is DateTime.MinValue uses "0000".
            var basename = image.ImageDateTaken > DateTime.MinValue? image.ImageDateTaken.ToString("HHmm") : "0000";
            // The pattern matches every catalog jpg starting with the prefix, and that count sets
            // the first suffix tried.
            var existingDirFiles = Directory.GetFiles(collectionImages.ImageCatalogPath, basename + @"*.jpg");
            var count = existingDirFiles.Length;
            string targetFilename;
            do
            {
                // The post-increment encodes the current count and leaves the next value ready in
                // case this name is already taken.
                var ext = PhotoMill.NumberSystems.PhotoNumberSystem.Encode(count++);

                // A multi-character encoding is written with its characters reversed; a single
                // character is used as is.
                if (ext.Length > 1)
                {
                    var arr = ext.ToCharArray();
                    Array.Reverse(arr);
                    ext = new string(arr);
                }

                targetFilename = basename + ext + ".jpg";
            }
            while (File.Exists(Path.Combine(collectionImages.ImageCatalogPath, targetFilename)));
            return targetFilename;
        }
    }
}
