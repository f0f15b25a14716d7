/*
 * Two image orientations, numbered from one, so zero matches neither member.
 */
namespace Priveria.PhotoMill.Model.ImageProcessing
{
  public enum ImageOrientation
  {
    Portait = 1,
    Landscape = 2
  }
}
