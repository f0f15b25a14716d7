/*
 * Holds the settings of one image processing job: output folder and file name template, watermark,
 * size and canvas options, quality, overlay text, gallery options and a minimum rating filter.
 * Relative output paths resolve against the parent job set's output directory, so the job must be
 * linked to that set first. The images that pass the rating filter are computed from the parent
 * set's input images and cached until invalidated or refreshed. Copying goes through two
 * overrides: one supplies a fresh instance and the other fills it with every setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using Priveria.Extensions.System;
using Priveria.PhotoMill.Model.ImageCollections;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
  public sealed class ImageProcessingJobArguments : JobArguments
  {
    private int _watermarkOpacity;
    private string _outputDirectoryAbsolute;
    /// <summary>
    /// Cache for GetFilterMatchedImages; null means it has not been computed or no input images
    /// were available.
    /// </summary>
    private List<ImageCollectionImage> _filterMatchedImages;

    /// <summary>
    /// Defaults are a name template built from the input file name and output extension tokens, a
    /// black canvas and quality 85. Filling a copy overwrites all of them.
    /// </summary>
    public ImageProcessingJobArguments()
    {
      OutputFilenameTemplate = "[*InputFileName*].[*OutputExtension*]";
      OutputCanvasColor = Color.FromRgb(0, 0, 0);
      OutputQuality = 85; // Default
    }

    protected override JobArguments DoNewCopyInstance(CopyDepth depth)
    {
      return new ImageProcessingJobArguments();
    }

    /// <summary>
    /// Writes every setting of this instance into target after the base class has filled its own
    /// part. The filter cache is not copied, so the copy computes its own.
    /// </summary>
    protected override void DoFillCopyInstance(JobArguments target, CopyDepth depth)
    {
      base.DoFillCopyInstance(target, depth);
      var src = target.CastTo<ImageProcessingJobArguments>(true);
      src.OutputDirectoryRelative = OutputDirectoryRelative;
      // The backing field is copied rather than the property, so an unset absolute path stays
      // unset and the copy keeps deriving it from its own parent set. Reading the property here
      // would also throw when no parent set is linked.
      src._outputDirectoryAbsolute = _outputDirectoryAbsolute;
      src.OutputFilenameTemplate = OutputFilenameTemplate;
      src.WatermarkPath = WatermarkPath;
      src.WatermarkOpacity = WatermarkOpacity;
      src.OutputWidth = OutputWidth;
      src.OutputHeight = OutputHeight;
      src.OutputCanvasIsFixedSize = OutputCanvasIsFixedSize;
      src.OutputCanvasColor = OutputCanvasColor;
      src.OutputWidthPortrait = OutputWidthPortrait;
      src.OutputWidthLandscape = OutputWidthLandscape;
      src.OutputHeightPortrait = OutputHeightPortrait;
      src.OutputHeightLandscape = OutputHeightLandscape;
      src.OutputLongSide = OutputLongSide;
      src.OutputQuality = OutputQuality;
      src.OverlayText = OverlayText;
      src.GalleryFormatName = GalleryFormatName;
      src.GalleryOutputUrlRelative = GalleryOutputUrlRelative;
      src.GalleryGeneratePage = GalleryGeneratePage;
      src.FilterRatingMinimum = FilterRatingMinimum;
    }

    public string OutputDirectoryRelative { get; set; }

    public string OutputDirectoryAbsolute
    {
      // A path that was set explicitly wins. Null or empty falls back to the parent set's output
      // directory combined with OutputDirectoryRelative, and that fallback throws
      // InvalidOperationException when no parent set is linked.
      get { return !string.IsNullOrEmpty(_outputDirectoryAbsolute) ? _outputDirectoryAbsolute : GetAbsoluteDirectory(OutputDirectoryRelative); }
      set { _outputDirectoryAbsolute = value; }
    }

    public string OutputFilenameTemplate { get; set; }

    public string WatermarkPath { get; set; }

    /// <summary>
    /// Clamped to 0-100 on every set: 150 is stored as 100 and -5 as 0.
    /// </summary>
    public int WatermarkOpacity
    {
      get { return _watermarkOpacity; }
      set
      {
        value = Math.Max(0, value);
        value = Math.Min(100, value);
        _watermarkOpacity = value;
      }
    }

    public int? OutputWidth { get; set; }
    public int? OutputHeight { get; set; }
    public bool OutputCanvasIsFixedSize { get; set; }
    public Color OutputCanvasColor { get; set; }

    public int? OutputWidthPortrait { get; set; }
    public int? OutputWidthLandscape { get; set; }
    public int? OutputHeightPortrait { get; set; }
    public int? OutputHeightLandscape { get; set; }
    public int? OutputLongSide { get; set; }

    public int OutputQuality { get; set; }

    public String OverlayText { get; set; }

    public string GalleryFormatName { get; set; }

    public string GalleryOutputUrlRelative { get; set; }

    public bool GalleryGeneratePage { get; set; }

    public int FilterRatingMinimum { get; set; }

    /// <summary>
    /// Derived from the parent set, so it is left out of XML serialization. It is the Gallery
    /// subfolder of the parent output directory and throws when no parent set is linked.
    /// </summary>
    [XmlIgnore]
    public string GalleryDirectory
    {
      get
      {
        return GetAbsoluteDirectory("Gallery");
      }
    }

    /// <summary>
    /// The cached list is reused until forceRefresh is passed or InvalidateFilterMatchedImages
    /// runs; changing FilterRatingMinimum does not clear it. It returns null when there is no
    /// parent set or no input images, and leaves the cache null so a later call tries again.
    /// </summary>
    public IList<ImageCollectionImage> GetFilterMatchedImages(bool forceRefresh = false)
    {
      if (_filterMatchedImages == null || forceRefresh)
      {
        var inputImages = (ParentSet != null) ? ParentSet.InputImages : null;
        if (inputImages != null)
        {

          _filterMatchedImages = new List<ImageCollectionImage>(inputImages.Length);

          foreach (var image in inputImages)
          {
            if (IsImageFilterMatched(image))
            {
              _filterMatchedImages.Add(image);
            }
          }
        }
        else
        {
          _filterMatchedImages = null;
        }
      }

      return _filterMatchedImages;
    }

    public void InvalidateFilterMatchedImages()
    {
      _filterMatchedImages = null;
    }

    public bool IsImageFilterMatched(ImageCollectionImage image)
    {
      var matched = true;

      // The filter applies only to minimums from 1 to 5: with minimum 4, a 3-rated image fails and
      // a 4-rated one passes. A minimum of 0, a negative one or one above 5 lets every image
      // through.
      if (FilterRatingMinimum > 0 && FilterRatingMinimum <= 5)
      {
        matched &= image.ImageRating >= FilterRatingMinimum;
      }

      return matched;
    }

    /// <summary>
    /// Throws InvalidOperationException, naming the job's Label, when the job is not linked to a
    /// parent set. An empty relative path returns the parent output directory itself.
    /// </summary>
    private string GetAbsoluteDirectory(string relativePath)
    {
      if (ParentSet == null)
      {
        throw new InvalidOperationException(string.Format("Could not determine output directory for job \"{0}\", because it has not been linked to the main job set", Label));
      }
      if (string.IsNullOrEmpty(relativePath))
      {
        return ParentSet.OutputDirectory;
      }
      return Path.Combine(ParentSet.OutputDirectory, relativePath);
    }
  }
}
