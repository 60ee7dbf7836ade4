/*
 * Reads the pixel dimensions and byte size of image files, and accepts only files that decode as
 * PNG. A missing path or an empty string gives a zero result or false, not an exception.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System.IO;
    using System.Windows.Media.Imaging;

    using Domain.Core.Common;

    public class ImageValidator : IImageValidator
    {
        public int[] GetImageResolution(string resourcePath)
        {
            var pngResolution = new int[2];
            if (string.IsNullOrEmpty(resourcePath) || !File.Exists(resourcePath))
            {
                // When the file is missing, both entries stay 0.
                return pngResolution;
            }

            using (var fs = new FileStream(resourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Any format the WPF decoders recognize is accepted here, and only the first frame
                // is measured. Decoding exceptions are not caught here, unlike in IsPngImage.
                var decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.None);
                var frame = decoder.Frames[0];
                // Width first: the callers read index 0 as the horizontal size.
                pngResolution[0] = frame.PixelWidth;
                pngResolution[1] = frame.PixelHeight;

                return pngResolution;
            }
        }

        public long GetImageSize(string resourcePath)
        {
            try
            {
                if (string.IsNullOrEmpty(resourcePath) || !File.Exists(resourcePath))
                {
                    return 0;
                }

                var fi = new FileInfo(resourcePath);
                return fi.Length;
            }
            catch (IOException)
            {
                // This also covers a file that disappears after the existence check, which
                // FileInfo reports with an IOException.
                return 0;
            }
        }

        public bool IsSupportedImage(string resourcePath)
        {
            // Only PNG counts as supported.
            return IsPngImage(resourcePath);
        }

        public static bool IsPngImage(string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath) || !File.Exists(resourcePath))
            {
                return false;
            }

            try
            {
                using (var fs = new FileStream(resourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Constructing the decoder throws when the stream is not PNG, and any
                    // exception is reported as false.
                    var _ = new PngBitmapDecoder(fs, BitmapCreateOptions.None, BitmapCacheOption.None);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
