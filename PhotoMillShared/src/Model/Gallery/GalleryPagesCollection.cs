/*
 * Ordered collection of gallery pages; the capacity constructor only preallocates the inner list,
 * which still grows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Priveria.PhotoMill.Model.Gallery
{
  public sealed class GalleryPagesCollection : Collection<GalleryPage>
  {
    public GalleryPagesCollection()
    { }

    public GalleryPagesCollection(int capacity) : base(new List<GalleryPage>(capacity)) { }
  }
}
