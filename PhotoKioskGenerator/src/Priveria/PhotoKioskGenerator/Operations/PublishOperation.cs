/*
 * Adds publishing to the inherited resize work. DoProcess lets the base class resize first and
 * stops there when the result is not a success or the operation is finishing. It then runs the
 * slideshow and gallery steps that the settings switch on. Both steps copy the files that the
 * resize wrote, found through GetResizedImagePath, so they need the base step to have run with the
 * same job arguments.
 */
using System;
using System.IO;
using System.Linq;
using Priveria.PhotoMill.Model.Gallery;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.ImageProcessing;
using Priveria.PhotoMill.Model.OperationsSettings;

namespace Priveria.PhotoKioskGenerator.Operations
{
    /// <summary>
    /// Resizes the collection's images for the enabled jobs, then fills the slideshow folder
    /// (with an interstitial slide every SlideshowInterstitialSlideSpacing images) and builds the
    /// HTML gallery with its zip archive in the gallery folder.
    /// </summary>
    public sealed class PublishOperation : ImageResizeOperation
    {
        private const string C_LABEL = "Publish Slideshow and Gallery";

        public PublishOperation(OperationController controller, PublishOperationSettings settings) : base(controller, C_LABEL, settings)
        {
        }

        public PublishOperationSettings PublishOperationSettings
        {
            get
            {
                const bool requireType = false;
                // With requireType false, CastTo returns null instead of throwing when
                // OperationSettings is not a PublishOperationSettings.
                return Extensions.System.Converters.CastTo<PublishOperationSettings>(OperationSettings, requireType);
            }
        }

        protected override OperationResult DoProcess(out string resultMessage)
        {
            var result = base.DoProcess(out resultMessage);
            // A cancelled run or a failed resize keeps the base result and message, so nothing is
            // published from a resize that did not complete.
            if (result != OperationResult.Success || IsFinishingOrFinished)
            {
                return result;
            }

            var settings = PublishOperationSettings;
            if (settings.SlideshowIsGenerated)
            {
                PublishSlideshow(settings);
            }

            if (settings.GalleryIsGenerated)
            {
                PublishGallery(settings);
            }

            resultMessage = "Publishing complete";
            AppendResultLog(resultMessage);
            return OperationResult.Success;
        }

        /// <summary>
        /// Replaces the slideshow folder's slides with the resized images that pass the rating
        /// filter, numbered in order so that interstitial slides fall between them.
        /// </summary>
        private void PublishSlideshow(PublishOperationSettings settings)
        {
            SetStateMessage("Publishing the slideshow", true);
            var job = settings.SlideshowJobArguments;
            var slideshowDirectory = ImageCollection.SlideshowOutputDirectory;
            Directory.CreateDirectory(slideshowDirectory);
            // Removes the previous run's slides, so numbered files from a longer earlier slideshow
            // do not remain.
            foreach (var oldSlide in Directory.GetFiles(slideshowDirectory, "*.jpg"))
            {
                File.Delete(oldSlide);
            }

            // The files are sorted by path so that the interstitials rotate in a fixed order. A
            // spacing of zero or less, or a missing folder, gives none.
            var interstitialSlides = settings.SlideshowInterstitialSlideSpacing > 0 && Directory.Exists(settings.SlideshowInterstitialSlidePath)
                ? Directory.GetFiles(settings.SlideshowInterstitialSlidePath, "*.jpg").OrderBy(path => path).ToArray()
                : new string[0];

            var images = job.GetFilterMatchedImages(forceRefresh: true);
            var slideNumber = 0;
            for (var i = 0; i < images.Count; i++)
            {
                var resizedImage = GetResizedImagePath(job, images[i]);
                // The five-digit counter prefix keeps the slides in show order by name, so slide
                // 12 made from a.jpg becomes 00012_a.jpg.
                File.Copy(resizedImage, Path.Combine(slideshowDirectory, string.Format("{0:D5}_{1}", ++slideNumber, Path.GetFileName(resizedImage))), true);

                // An interstitial follows every spacing-th image but never the last image. With
                // spacing 3, seven images and two interstitial files, they follow images 3 and 6
                // as slides 00004 and 00008, nine files in all. With six images, none follows
                // image 6.
                if (interstitialSlides.Length > 0 && (i + 1) % settings.SlideshowInterstitialSlideSpacing == 0 && i + 1 < images.Count)
                {
                    // The index cycles through the interstitials. After image 3 it is (3/3-1)%2 =
                    // 0, after image 6 it is 1, and after image 9 it wraps back to 0.
                    var interstitialSlide = interstitialSlides[((i + 1) / settings.SlideshowInterstitialSlideSpacing - 1) % interstitialSlides.Length];
                    File.Copy(interstitialSlide, Path.Combine(slideshowDirectory, string.Format("{0:D5}_{1}", ++slideNumber, Path.GetFileName(interstitialSlide))), true);
                }
            }

            // Every slide number beyond the image count went to an interstitial.
            AppendResultLog("Slideshow published with {0} images and {1} interstitial slides", new object[] { images.Count, slideNumber - images.Count });
        }

        /// <summary>
        /// Copies each image's gallery sizes into the gallery folder, then writes the gallery pages
        /// and the archive from the templates.
        /// </summary>
        private void PublishGallery(PublishOperationSettings settings)
        {
            SetStateMessage("Publishing the gallery", true);
            var collection = ImageCollection;
            var galleryJobs = settings.GalleryJobArgumentsCollection;
            // The gallery takes all input images of the jobs arguments, not the slideshow's
            // rating-filtered list.
            var images = settings.JobsArguments.InputImages;
            var imagesDetails = new ImageDetailsCollection(images.Length);

            foreach (var image in images)
            {
                var imageDetails = new ImageDetails(image);
                foreach (var job in galleryJobs)
                {
                    var resizedImage = GetResizedImagePath(job, image);
                    // Each gallery job gets its own relative folder under the gallery output
                    // directory. The stored URL uses the same folder joined with a forward slash.
                    var galleryImage = Path.Combine(collection.GalleryOutputDirectory, job.GalleryOutputUrlRelative, Path.GetFileName(resizedImage));
                    Directory.CreateDirectory(Path.GetDirectoryName(galleryImage));
                    File.Copy(resizedImage, galleryImage, true);
                    imageDetails.Add(new ImageFormatProperties(job.GalleryFormatName, collection, image, job, galleryImage, job.GalleryOutputUrlRelative + "/" + Path.GetFileName(galleryImage)));
                }
                imagesDetails.Add(imageDetails);
            }

            var gallery = new Gallery(collection, imagesDetails, settings.GalleryPageSize, DateTime.Now, null, collection.ApplicationSettings.GalleryTemplatesDirectory);
            // Saving reports its item counts through the operation's progress.
            gallery.SaveGallery((items, totalItems) => SetProgress(items, totalItems, true));
            gallery.SaveGalleryArchive();
            AppendResultLog("Gallery published with {0} images on {1} pages", new object[] { imagesDetails.Count, gallery.Pages.Count });
        }

        /// <summary>
        /// The file the resize step wrote for an image.
        /// </summary>
        private static string GetResizedImagePath(ImageProcessingJobArguments job, ImageCollectionImage image)
        {
            // GetOutputFilename, given the job and the image's name without its extension, yields
            // the name the resize wrote in the job's absolute output directory.
            return Path.Combine(job.OutputDirectoryAbsolute, GetOutputFilename(job, Path.GetFileNameWithoutExtension(image.FilePath)));
        }
    }
}
