/*
 * Keeps a process-wide lookup from clip-art name to PNG file path, built once from a folder tree
 * and then queried by name. LoadClipArtFiles must run before TryGetClipArt, which otherwise throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain.Core;

namespace Domain.Core.Common.Compatibility
{
    internal static class ClipArtHelper
    {
        private static Dictionary<string, string> _clipArtFilePaths;

        internal static void LoadClipArtFiles(IAppEnvService appEnvService)
        {
            // Only the first call scans the disk; later calls keep the existing map even when
            // given another service.
            if (_clipArtFilePaths == null)
            {
                _clipArtFilePaths = GetNameAndFilePath(appEnvService);
            }
        }

        internal static bool TryGetClipArt(string clipArtName, out string filePath)
        {
            if (clipArtName == null)
            {
                throw new ArgumentNullException(nameof(clipArtName));
            }

            if (_clipArtFilePaths == null)
            {
                throw new InvalidOperationException("File List not initialized. Invoke LoadClipArtFiles.");
            }

            return _clipArtFilePaths.TryGetValue(clipArtName, out filePath);
        }

        private static Dictionary<string, string> GetNameAndFilePath(IAppEnvService appEnvService)
        {
            var startPath = Path.Combine(
                appEnvService.PropertyDefinitionPath,
                Constants.ScreenDesign,
                Constants.GraphicObjects,
                Constants.Cliparts04);

            var filePaths = Directory.EnumerateFiles(startPath, "*.png", SearchOption.AllDirectories);

            // Keys are file names without extension, so a/Star.png maps "Star" to its full path;
            // two files with the same base name in different subfolders make ToDictionary throw
            // ArgumentException.
            return filePaths.ToDictionary(Path.GetFileNameWithoutExtension, f => f);
        }
    }
}
