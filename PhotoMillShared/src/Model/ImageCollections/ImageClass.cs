/*
 * Two image kinds, numbered from one: collection image and source image.
 */
namespace Priveria.PhotoMill.Model.ImageCollections
{
  public enum ImageClass
  {
    CollectionImage = 1,
    SourceImage = 2
  }
}
