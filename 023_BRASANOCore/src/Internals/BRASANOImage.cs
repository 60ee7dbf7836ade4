/*
 * Wraps one image file as a WPF BitmapImage together with its pixel size, as read by
 * System.Drawing. When the path is empty or names no file, it falls back to a shared placeholder
 * image. The constructor decides once which of the two is used, and GetImage and getSize then
 * return either the instance's own pair or the static placeholder pair. Both loaders open a
 * stream, read the size from it first, rewind it to build the bitmap, and dispose it afterwards.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.ScriptServices;

namespace BRASANO.Core.Internals
{
    public class BRASANOImage
    {
        private BitmapImage _bitmapImage;
        /// <summary>
        /// Shared by all instances and loaded at most once. It stays null, and the matching size
        /// stays zero, when neither a placeholder file nor an embedded resource is found.
        /// </summary>
        private static BitmapImage _placeHolderImage;
        private Size _originalSize;
        private static Size _placeHolderSize;
        private bool _usePlaceHolder;

        public BRASANOImage(string path, bool useOriginalSize = true,int width = 0, int height = 0)
        {
            SetImageFile(path, width, height, useOriginalSize);
        }
        public object GetImage()
        {
            return _usePlaceHolder ? _placeHolderImage : _bitmapImage;
        }
        public Size getSize()
        {
            return _usePlaceHolder ? _placeHolderSize : _originalSize;
        }
        private void SetImageFile(string path, int width, int height, bool useOriginalSize)
        {
            // A path such as "C:\images\" has an empty file name, so it also selects the
            // placeholder.
            _usePlaceHolder = string.IsNullOrEmpty(path) || string.IsNullOrEmpty(Path.GetFileName(path));
            _bitmapImage = null;

            if (_usePlaceHolder)
            {
                InitializePlaceHolder();
            }
            else
            {
                LoadImage(path, width, height, useOriginalSize);
            }
        }
        private static void InitializePlaceHolder()
        {
            // A null image means no earlier call found a placeholder, so each new placeholder
            // instance tries again.
            if (_placeHolderImage != null)
            {
                return;
            }

            var location = Path.Combine(FilePaths.ResourcesPath, "PlaceHolder.png");
            Stream streamToUse;
            if (!File.Exists(location))
            {
                streamToUse = typeof(BRASANOImage).Assembly.GetManifestResourceStream("PlaceHolder.png");
                if (streamToUse == null)
                    return;
            }
            else
            {
                streamToUse = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            using (streamToUse)
            {
                _placeHolderSize = GetOriginalSize(streamToUse);
                _placeHolderImage = CreateImage(streamToUse);
            }
        }

        private void LoadImage(string path, int width, int height, bool useOriginalSize)
        {
            using (var stream = new FileStream(Path.GetFullPath(path), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var size = GetOriginalSize(stream);
                _bitmapImage = CreateImage(stream, useOriginalSize, width, height);
                _originalSize = size;
            }
        }

        private static BitmapImage CreateImage(Stream stream, bool useOriginalSize = true, int width = 0, int height = 0)
        {
            var bitmapImage = new BitmapImage();
            // GetOriginalSize has already read this stream, so it must be rewound before WPF
            // decodes it.
            stream.Seek(0, SeekOrigin.Begin);
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            // OnLoad decodes everything during EndInit, which is what lets both callers dispose
            // the stream as soon as this returns.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;


            // A zero width or height leaves that axis unconstrained. getSize still reports the
            // undecoded size read by GetOriginalSize, not the decoded one.
            if (!useOriginalSize)
            {
                bitmapImage.DecodePixelWidth = width;
                bitmapImage.DecodePixelHeight = height;
            }

            bitmapImage.EndInit();

            return bitmapImage;
        }

        private static Size GetOriginalSize(Stream stream)
        {
            using (var image = Image.FromStream(stream, false, false))
            {
                return image.Size;
            }
        }
    }
}
