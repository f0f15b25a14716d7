/*
 * An ordered Collection of ImageDetails, where the capacity constructor sizes the backing List
 * ahead of time so that adding up to that many items does not grow it.
 */
using Priveria.Extensions.System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Priveria.PhotoMill.Model.ImageProcessing
{
    /// <summary>
    /// Represents a list of ImageDetails objects
    /// </summary>
    public sealed class ImageDetailsCollection: Collection<ImageDetails>
    {
          public ImageDetailsCollection()
          { }

          public ImageDetailsCollection(int capacity) : base(new List<ImageDetails>(capacity))
          { }
     }
}
