/*
 * Loads images for display and places them inside a layout box. GetImage validates the path and
 * reports failures as an error message with a null image, while ApplyProportionalMode delegates to
 * one ProportionalModeHelper shared by every caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using Bellero.ScriptServices;

namespace BRASANO.Core.Internals
{
    internal static class ImageAccessor
    {
        private const string ErrorNoFreeSpaceInCacheText = "Unable to load image.";
        private const string ErrorNotAvailableFormatOrSizeText = "Image not found.\nThere are no files with\n .png in the Image folder.";

        private static ProportionalModeHelper _proportionalModeHelper;

        public static Rect ApplyProportionalMode(BRASANOImage image, PropertyAccessor imageLayout, int pointX, int pointY, int width, int height)
        {
            // The helper is built on first use, so the script globals it reads in its constructor
            // are fetched once and reused afterwards.
            return (_proportionalModeHelper ??
                    (_proportionalModeHelper = new ProportionalModeHelper(ScriptProvider.Instance)))
                .ApplyProportionalMode(image, imageLayout, pointX, pointY, width, height);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static BRASANOImage GetImage(string path, bool useOriginalSize, int width, int height, out string error)
        {
            // Double quotes around a pasted path are removed before it is checked.
            path = path?.Trim('"');

            if (string.IsNullOrEmpty(path))
            {
                error = null;
                // An empty path is not an error: an image with no file is returned and error stays
                // null.
                return new BRASANOImage(null, useOriginalSize, width, height);
            }

            if (File.Exists(path) == false)
            {
                // A path naming no existing file gives a null image with this message.
                error = ErrorNotAvailableFormatOrSizeText;
                return null;
            }

            try
            {
                error = null;
                return new BRASANOImage(path, useOriginalSize, width, height);
            }
            catch (Exception)
            {
                // Any exception while constructing the image is reported with this message and a
                // null image.
                error = ErrorNoFreeSpaceInCacheText;
            }

            return null;
        }
    }
}
