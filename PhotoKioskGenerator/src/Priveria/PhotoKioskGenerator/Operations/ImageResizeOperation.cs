/*
 * Produces resized JPEG copies of a set of input images, one for each enabled job. DoProcess opens
 * each image, decodes its first frame and passes it to ResizeImage for every job whose filter
 * matches. ResizeImage skips outputs that already exist, builds an ImageResizeOperationArgs
 * holding the target size and canvas, renders with ResizeImageWithVisual and encodes the result as
 * JPEG. Rendering rotates the image from its orientation metadata, centres it on the canvas, and
 * can add a background, a watermark and a text band. Progress counts image and enabled-job pairs,
 * and derived operations can set their own label and override that total.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Priveria.PhotoMill;
using Priveria.PhotoMill.Model;
using System.Linq;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.ImageProcessing;
using Priveria.PhotoMill.Model.OperationsSettings;

namespace Priveria.PhotoKioskGenerator.Operations
{
    public class ImageResizeOperation : Operation
    {
        private const string C_LABEL = "Resize Images";

        public ImageResizeOperation(OperationController controller, ImageResizeOperationSettings settings) : base(controller, C_LABEL, settings)
        {
        }

        /// <summary>
        /// Lets a derived operation run the same resize pipeline under its own label.
        /// </summary>
        protected ImageResizeOperation(OperationController controller, string label, ImageResizeOperationSettings settings) : base(controller, label, settings)
        {
        }

        public ImageCollection ImageCollection => ImageResizeOperationSettings?.ImageCollection;

        public ImageResizeOperationSettings ImageResizeOperationSettings
        {
            get
            {
                const bool requireType = false;
                return Extensions.System.Converters.CastTo<ImageResizeOperationSettings>(OperationSettings, requireType);
            }
        }

        public override bool CanRunMultipleInstances => false;

        protected override OperationResult DoProcess(out string resultMessage)
        {
            var resizeList = ImageResizeOperationSettings.JobsArguments.InputImages;
            var jobsArguments = ImageResizeOperationSettings.JobsArguments;
            // The progress total counts every image against every enabled job; a job skipped by
            // the filter counts as processed, so the bar reaches the total.
            var totalWorkItems = GetProgressTotalWorkItems(resizeList, jobsArguments);
            var processedWorkItems = 0;

            for (var i = 0; i < resizeList.Length; i++)
            {
                // Cancellation is checked once per image, so all enabled jobs for the current
                // image finish before the run stops.
                if (IsFinishingOrFinished)
                {
                    resultMessage = ResultMessage;
                    return Result;
                }

                var image = resizeList[i];

                // Progress is set before each image from the pairs already handled, so the bar
                // moves in steps of one image's worth of jobs.
                SetProgress(processedWorkItems, totalWorkItems, true);
                
                var baseFilename = Path.GetFileNameWithoutExtension(image.FilePath);
                AppendResultLog($@"Processing image {baseFilename} ({i + 1} of {resizeList.Length})");

                {
                    SetStateMessage($"Processing image {(i + 1)} of {resizeList.Length}", true, appendToResultLog: false);
                    // With BitmapCacheOption.None, pixels are decoded from the stream only when
                    // needed. Every job for this image must therefore render inside this using
                    // block while the stream is still open.
                    using (Stream largeImageStream = new FileStream(image.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var jpegDecoder = BitmapDecoder.Create(largeImageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                        var largeImage = jpegDecoder.Frames[0];

                        for (var jobIndex = 0; jobIndex < jobsArguments.Count; jobIndex++)
                        {
                            // A job that is missing, is not of this type or is left out of the
                            // batch does not advance processedWorkItems. This matches
                            // GetProgressTotalWorkItems, which counts only jobs with
                            // IncludeInBatch.
                            if (!(jobsArguments.GetJob(jobIndex) is ImageProcessingJobArguments job) || !job.IncludeInBatch)
                            {
                                continue;
                            }

                            if (!job.IsImageFilterMatched(image))
                            {
                                AppendResultLog($@"- Skipping ""{job.GalleryFormatName}"" size (excluded by filter)", endOfLine: true);
                                processedWorkItems++;
                                continue;
                            }

                            // The log line is written in two parts: this part has no line end, and
                            // the outcome is appended below without a timestamp to finish the same
                            // line.
                            AppendResultLog($@"- Generating ""{job.GalleryFormatName}"" size ... ", endOfLine: false);
                            // With forceOverwrite false, an existing output is kept and reported
                            // as skipped, so a rerun only fills in missing sizes.
                            var converted = ResizeImage(largeImage, baseFilename, job, forceOverwrite: false);
                            AppendResultLog(converted ? @"[New File Generated]" : @"[Previously Resized File Skipped]", prependTime: false, endOfLine: true);
                            processedWorkItems++;
                        }
                    }
                }
            }

            SetProgress(processedWorkItems, totalWorkItems, true);

            resultMessage = "Images resized successfully";
            return OperationResult.Success;
        }

        /// <summary>
        /// Resizes a single image and saves it as a JPEG using the specified arguments
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if no output path was specified for the conversion</exception>
        private bool ResizeImage(BitmapFrame image, string baseFilename, ImageProcessingJobArguments args, bool forceOverwrite = false)
        {
            // ResizeImage returns false without drawing when the output exists and forceOverwrite
            // is false. It returns true after a new JPEG has been written, and it creates the
            // output directory on first use.
            var outputFilename = GetOutputFilename(args, baseFilename);
            var outputPathAbsolute = args.OutputDirectoryAbsolute;

            if (string.IsNullOrEmpty(outputPathAbsolute))
            {
                throw new InvalidOperationException("No output path was specified for the conversion");
            }

            if (!Directory.Exists(outputPathAbsolute))
            {
                Directory.CreateDirectory(outputPathAbsolute);
            }

            var outputImageFullPath = Path.Combine(outputPathAbsolute, outputFilename);

            if (File.Exists(outputImageFullPath) && !forceOverwrite)
            {
                return false;
            }

            var opArgs = new ImageResizeOperationArgs(image, args);

            var outImage = ResizeImageWithVisual(image, opArgs, baseFilename);

            using (Stream outStream = new FileStream(outputImageFullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                // QualityLevel comes straight from the job; JpegBitmapEncoder accepts values from
                // 1 to 100.
                var jpegEncoder = new JpegBitmapEncoder { QualityLevel = args.OutputQuality };

                jpegEncoder.Frames.Add(outImage);
                jpegEncoder.Save(outStream);
            }

            outImage = null;

            // The first collection queues unreachable render objects for finalization, the wait
            // runs the finalizers, and the second collection reclaims what they released before
            // the next output is drawn.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            return true;
        }

        /// <summary>
        /// The file name a job gives the resized copy of an input file.
        /// </summary>
        protected static string GetOutputFilename(ImageProcessingJobArguments args, string baseFilename)
        {
            // Both tokens are matched case-sensitively. For example, the template
            // "[*InputFileName*]_web.[*OutputExtension*]" with base name "1405b" gives
            // "1405b_web.jpg".
            var outputFilename = args.OutputFilenameTemplate.Replace("[*InputFileName*]", baseFilename);
            outputFilename = outputFilename.Replace("[*OutputExtension*]", "jpg");
            return outputFilename;
        }

        /// <summary>
        /// Derives the per-image render settings for one job: rotation from the orientation
        /// metadata, the output image size, the canvas size and colour, and the watermark and
        /// overlay text.
        /// </summary>
        private sealed class ImageResizeOperationArgs
        {
            private double _watermarkOpacity;

            public ImageResizeOperationArgs(BitmapFrame image, ImageProcessingJobArguments args)
            {
                Image = image;
                ImageOrientation = GetImageOrientation(image);
                // For 90 and 270 degrees the stored width and height are swapped before sizing, so
                // limits apply to the image as it will be shown. A 4000x3000 frame tagged 90 is
                // sized as a 3000x4000 portrait.
                var isRotation = ImageOrientation == 90 || ImageOrientation == 270;
                var width = isRotation ? Image.PixelHeight : Image.PixelWidth;
                var height = isRotation ? Image.PixelWidth : Image.PixelHeight;
                int newWidth, newHeight;
                GetOutputDimensions(width, height, args, out newWidth, out newHeight);
                OutputHeight = newHeight;
                OutputWidth = newWidth;
                OutputCanvasColor = args.OutputCanvasColor;
                OutputCanvasIsFixedSize = args.OutputCanvasIsFixedSize;
                // A fixed canvas takes OutputWidth and OutputHeight from the job. Both must be
                // set, because Nullable.Value throws InvalidOperationException on null.
                if (args.OutputCanvasIsFixedSize)
                {
                    OutputCanvasHeight = args.OutputHeight.Value;
                    OutputCanvasWidth = args.OutputWidth.Value;
                }
                else
                {
                    OutputCanvasHeight = OutputHeight;
                    OutputCanvasWidth = OutputWidth;
                }

                OutputRotation = ImageOrientation;
                // The job gives opacity as a percentage, and the setter clamps the result to 0..1:
                // for example, 35 becomes 0.35 and 150 becomes 1.
                WatermarkOpacity = args.WatermarkOpacity/100d;
                WatermarkPath = args.WatermarkPath;
                OverlayText = args.OverlayText;

                // Always centred here; the left and right branches in ResizeImageWithVisual are
                // reached only if this property is changed afterwards.
                OverlayTextHorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }

            /// <summary>
            /// Builds arguments with only a width and height limit. The watermark uses this to fit
            /// within the canvas while keeping its aspect ratio.
            /// </summary>
            public ImageResizeOperationArgs(BitmapFrame image, int outputWidth, int outputHeight) : this(image, new ImageProcessingJobArguments { OutputWidth = outputWidth, OutputHeight = outputHeight })
            {
            }

            public double WatermarkOpacity
            {
                get
                {
                    return _watermarkOpacity;
                }
                set
                {
                    _watermarkOpacity = value;
                    _watermarkOpacity = Math.Max(0, _watermarkOpacity);
                    _watermarkOpacity = Math.Min(1, _watermarkOpacity);
                }
            }

            public string WatermarkPath { get; set; }

            public string OverlayText { get; set; }

            public HorizontalAlignment OverlayTextHorizontalAlignment { get; set; }

            public BitmapFrame Image { get; }

            public int ImageOrientation { get; }

            public int OutputRotation { get; set; }

            public int OutputWidth { get; set; }

            public int OutputHeight { get; set; }

            public int OutputCanvasWidth { get; set; }

            public int OutputCanvasHeight { get; set; }

            public bool OutputCanvasIsFixedSize { get; set; }

            public Color OutputCanvasColor { get; set; }

            public double OutputWidthScaleFactor => (double)OutputWidth / Image.PixelWidth;

            public double OutputHeightScaleFactor => (double)OutputHeight / Image.PixelHeight;

            // Returns the orientation of an image (in degrees rotation, clockwise). Assumes that the image falls on 90 degree boundaries
            public static int GetImageOrientation(BitmapFrame image)
            {
                // Orientation flag 6 maps to 90, 3 to 180 and 8 to 270. A missing flag, 7 and any
                // other value give 0. The (ushort) cast unboxes, so it needs the stored value to
                // be a boxed ushort.
                if (image.Metadata is BitmapMetadata metadata && metadata.ContainsQuery("System.Photo.Orientation"))
                {
                    var flag = metadata.GetQuery("System.Photo.Orientation");

                    if (flag != null)
                    {
                        switch ((ushort)flag)
                        {
                            case 7:
                                break;
                            case 6:
                                return 90;
                            case 3:
                                return 180;
                            case 8:
                                return 270;
                        }
                    }
                }

                return 0;
            }

            /// <summary>
            /// GetOutputDimensions picks one scale factor in this order: the orientation-specific
            /// height, then the width, then the long side, then both generic limits (the smaller
            /// factor wins), then width alone, then height alone. It throws if none is set and
            /// never scales up. For example, a 3000x4000 portrait with only OutputLongSide 1200
            /// scales by 0.3 to 900x1200.
            /// </summary>
            private static void GetOutputDimensions(int width, int height, ImageProcessingJobArguments args, out int newWidth, out int newHeight)
            {
                int imageSide, imageShortSide;
                var orientation = GetImageOrientation(width, height, out imageSide, out imageShortSide);

                // -1 marks that no target has been chosen yet. A target of 0 gives a factor of 0,
                // which passes the checks below and yields a 0x0 size.
                double scaleFactor = -1;

                switch (orientation)
                {
                    case PhotoMill.Model.ImageProcessing.ImageOrientation.Landscape:
                        if (args.OutputHeightLandscape != null)
                        {
                            scaleFactor = (double)args.OutputHeightLandscape.Value / height;
                        }
                        else if (args.OutputWidthLandscape != null)
                        {
                            scaleFactor = (double)args.OutputWidthLandscape.Value / width;
                        }
                        else if (args.OutputLongSide != null)
                        {
                            scaleFactor = (double)args.OutputLongSide.Value / width;
                        }
                        break;
                    case PhotoMill.Model.ImageProcessing.ImageOrientation.Portait:
                        if (args.OutputHeightPortrait != null)
                        {
                            scaleFactor = (double)args.OutputHeightPortrait.Value / height;
                        }
                        else if (args.OutputWidthPortrait != null)
                        {
                            scaleFactor = (double)args.OutputWidthPortrait.Value / width;
                        }
                        else if (args.OutputLongSide != null)
                        {
                            scaleFactor = (double)args.OutputLongSide.Value / height;
                        }
                        break;
                    default:
                        throw new Exception("Invalid image orientation returned by GetImageOrientation(width,height)");
                }

                if (scaleFactor < 0)
                {
                    if (args.OutputWidth != null && args.OutputHeight != null)
                    {
                        var scaleFactorW = (double)args.OutputWidth.Value / width;
                        var scaleFactorH = (double)args.OutputHeight.Value / height;
                        // For example, a 4000x3000 image with limits 1920x1080 gets min(0.48,
                        // 0.36) = 0.36, which gives 1440x1080.
                        scaleFactor = Math.Min(scaleFactorW, scaleFactorH); // Maintain correct aspect ratio with override size
                    }
                    else if (args.OutputWidth != null)
                    {
                        scaleFactor = (double)args.OutputWidth.Value / width;
                    }
                    else if (args.OutputHeight != null)
                    {
                        scaleFactor = (double)args.OutputHeight.Value / height;
                    }
                }

                if (scaleFactor < 0)
                {
                    throw new InvalidOperationException("Invalid image resize arguments. No target width or height was specified.");
                }

                scaleFactor = scaleFactor > 1 ? 1 : scaleFactor;

                // The products are truncated toward zero, so an output can be up to one pixel
                // short of its exact scaled size.
                newWidth = (int)(width * scaleFactor);
                newHeight = (int)(height * scaleFactor);
            }

            private static ImageOrientation GetImageOrientation(int width, int height)
            {
                // A square image counts as portrait, because only a strictly greater width counts
                // as landscape.
                return width > height ? PhotoMill.Model.ImageProcessing.ImageOrientation.Landscape : PhotoMill.Model.ImageProcessing.ImageOrientation.Portait;
            }

            private static ImageOrientation GetImageOrientation(int width, int height, out int longSide, out int shortSide)
            {
                var orientation = GetImageOrientation(width, height);

                switch (orientation)
                {
                    case PhotoMill.Model.ImageProcessing.ImageOrientation.Landscape:
                        longSide = width;
                        shortSide = height;
                        break;
                    case PhotoMill.Model.ImageProcessing.ImageOrientation.Portait:
                        longSide = height;
                        shortSide = width;
                        break;
                    default:
                        throw new Exception("Invalid image orientation returned by GetImageOrientation(width,height)");
                }

                return orientation;
            }
        }

        private BitmapFrame ResizeImageWithVisual(BitmapFrame image, ImageResizeOperationArgs opArgs, string baseFilename)
        {
            var visual = new DrawingVisual();
            var dc = visual.RenderOpen();

            var canvasHeight = opArgs.OutputCanvasHeight;
            var canvasWidth = opArgs.OutputCanvasWidth;
            var imageHeight = opArgs.OutputHeight;
            var imageWidth = opArgs.OutputWidth;

            // The frame is drawn in its stored, unrotated shape and then turned about the canvas
            // centre. For a 900x1200 rotated output, a 1200x900 rect placed at (-150, 150) becomes
            // 900x1200 filling the canvas after a 90 degree turn about (450, 600).
            if (Math.Abs(opArgs.OutputRotation) == 90 || Math.Abs(opArgs.OutputRotation) == 270)
            {
                imageHeight = opArgs.OutputWidth; // Rotation to portrait orientation. Swap Width x Height
                imageWidth = opArgs.OutputHeight;
            }

            var imageHost = new DrawingGroup();
            // High-quality scaling is used for the photo; the watermark below uses low quality.
            RenderOptions.SetBitmapScalingMode(imageHost, BitmapScalingMode.HighQuality);

            imageHost.Children.Add(new ImageDrawing(image, new Rect((canvasWidth - imageWidth) / 2d, (canvasHeight - imageHeight) / 2d, imageWidth, imageHeight)));

            if (opArgs.OutputRotation != 0)
            {
                imageHost.Transform = new RotateTransform(opArgs.OutputRotation, canvasWidth / 2d, canvasHeight / 2d);
            }

            // The background is drawn first, so the photo, the watermark and then the text are
            // layered on top of it. Without a fixed canvas, the canvas matches the image size and
            // no background is drawn.
            if (opArgs.OutputCanvasIsFixedSize)
            {
                dc.DrawRectangle(new SolidColorBrush(opArgs.OutputCanvasColor), null, new Rect(0, 0, canvasWidth, canvasHeight));
            }

            dc.DrawDrawing(imageHost);

            if (!string.IsNullOrEmpty(opArgs.WatermarkPath) && opArgs.WatermarkOpacity > 0)
            {
                using (Stream largeImageStream = new FileStream(opArgs.WatermarkPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // OnLoad decodes the whole watermark while its stream is open.
                    var jpegDecoder = BitmapDecoder.Create(largeImageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    var watermarkImage = jpegDecoder.Frames[0];
                    // The watermark is fitted within the canvas, never scaled up, and centred like
                    // the photo.
                    var watermarkOpArgs = new ImageResizeOperationArgs(watermarkImage, canvasWidth, canvasHeight);

                    var watermarkHost = new DrawingGroup();
                    RenderOptions.SetBitmapScalingMode(watermarkHost, BitmapScalingMode.LowQuality);

                    watermarkHost.Children.Add(new ImageDrawing(watermarkImage, new Rect((canvasWidth - watermarkOpArgs.OutputWidth) / 2d, (canvasHeight - watermarkOpArgs.OutputHeight) / 2d, watermarkOpArgs.OutputWidth, watermarkOpArgs.OutputHeight)));

                    // The same condition guards both PushOpacity and Pop, so the push and pop stay
                    // paired and a full-opacity watermark needs neither.
                    if (opArgs.WatermarkOpacity < 1)
                    {
                        dc.PushOpacity(opArgs.WatermarkOpacity);
                    }

                    dc.DrawDrawing(watermarkHost);

                    if (opArgs.WatermarkOpacity < 1)
                    {
                        dc.Pop();
                    }
                }
            }

            if (!string.IsNullOrEmpty(opArgs.OverlayText))
            {
                // The token is matched case-sensitively.
                var text = opArgs.OverlayText.Replace("[*InputFilename*]", baseFilename);

                var formatted = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 64, Brushes.White);
                var formattedShadow = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 64, Brushes.Black);
                // The band runs the full canvas width at the bottom and is 20 DIPs taller than the
                // text; an alpha of 85 out of 255 makes it translucent black.
                var rect = new Rect(0, canvasHeight - formatted.Height - 20, canvasWidth, formatted.Height + 20);

                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(85, 0, 0, 0)), null, rect);

                Point lastLineStartPos;
                switch (opArgs.OverlayTextHorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        // Text is placed 10 DIPs above the canvas bottom, which leaves 10 DIPs of
                        // band above and below it.
                        lastLineStartPos = new Point(10, canvasHeight - formatted.Height - 10);
                        break;
                    case HorizontalAlignment.Right:
                        lastLineStartPos = new Point(canvasWidth - formatted.Width - 10, canvasHeight - formatted.Height - 10);
                        break;
                    case HorizontalAlignment.Center:
                    default:
                        lastLineStartPos = new Point((canvasWidth - formatted.Width) / 2, canvasHeight - formatted.Height - 10);
                        break;
                }

                // The black copy is drawn first, offset 2 DIPs right and down, so the white text
                // sits on top of its shadow.
                var lastLineStartPosShadow = new Point(lastLineStartPos.X + 2, lastLineStartPos.Y + 2);

                dc.DrawText(formattedShadow, lastLineStartPosShadow);
                dc.DrawText(formatted, lastLineStartPos);
            }

            // The drawing context must be closed before the visual is rendered; otherwise the
            // recorded content is not yet committed to the visual.
            dc.Close();

            // At 96 DPI one DIP equals one pixel, so the canvas sizes computed above become the
            // output size in pixels.
            var bitmap = new RenderTargetBitmap(canvasWidth, canvasHeight, 96.0, 96.0, PixelFormats.Default);
            bitmap.Render(visual);

            return BitmapFrame.Create(bitmap);
        }

        /// <summary>
        /// The total is the number of images times the number of jobs with IncludeInBatch; 20
        /// images and 3 enabled jobs give 60.
        /// </summary>
        protected virtual int GetProgressTotalWorkItems(ImageCollectionImage[] images, JobsArguments resizeArguments)
        {
            var jobsCount = resizeArguments.Jobs.Count(job => job.IncludeInBatch);
            return images.Length * jobsCount;
        }
    }
}
