/*
 * Re-encodes an image file as PNG at a destination path. Before writing, it checks both paths and
 * creates the destination folder when it is missing; afterwards it clears the read-only attribute
 * on the written file.
 */
namespace Bellero.Core
{
    using System;
    using System.IO;
    using System.Windows.Media.Imaging;
    using Bellero.Shared;
    using Domain.Core.Common;

    public class ImageConverter : IImageConverter
    {
        public void ConvertToBitmap(string srcPath, string dstPath)
        {
            if (string.IsNullOrEmpty(srcPath))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(srcPath));
            }

            if (string.IsNullOrEmpty(dstPath))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(dstPath));
            }

            // The source must pass PathUtils validation and exist before anything is created; an
            // invalid destination path is reported as a FormatException rather than an argument
            // exception.
            if (!PathUtils.TryGetValidatedFilePath(srcPath, out var source))
            {
                throw Exceptions.ArgumentInvalid(nameof(srcPath), "source file path is not valid");
            }

            if (!source.Exists)
            {
                throw new FileNotFoundException("Source file not found");
            }

            if (!PathUtils.TryGetValidatedFilePath(dstPath, out var destination))
            {
                throw new FormatException("Destination file path is not in correct format");
            }

            if (!Directory.Exists(destination.DirectoryName))
            {
                Directory.CreateDirectory(destination.DirectoryName);
            }

            var encoder = new PngBitmapEncoder();
            // srcPath must be an absolute path here, since new Uri throws UriFormatException on a
            // relative string.
            encoder.Frames.Add(BitmapFrame.Create(new Uri(srcPath)));
            // File.Create overwrites an existing destination; the attributes are read and ReadOnly
            // is cleared while the stream is still open.
            using (Stream stream = File.Create(dstPath))
            {
                encoder.Save(stream);

                var attributes = File.GetAttributes(dstPath);
                attributes = attributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(dstPath, attributes);
            }
        }
    }
}
