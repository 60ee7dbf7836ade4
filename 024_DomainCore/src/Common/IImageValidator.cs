/*
 * Inspects an image by path: its resolution as an int array, its size as a long, and whether it is
 * supported.
 */
namespace Domain.Core.Common
{
    public interface IImageValidator
    {
        int[] GetImageResolution(string resourcePath);
        long GetImageSize(string resourcePath);
        bool IsSupportedImage(string resourcePath);
    }
}
