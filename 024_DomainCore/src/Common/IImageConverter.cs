/*
 * Converts the image at srcPath into a bitmap written to dstPath.
 */
namespace Domain.Core.Common
{
    public interface IImageConverter
    {
        void ConvertToBitmap(string srcPath, string dstPath);
    }
}
