/*
 * File-system helpers: two recursive directory copies, create and delete calls guarded by
 * existence checks, a byte to megabyte conversion and a path-syntax check. The DirectoryInfo copy
 * lets exceptions out, while the string copy reports failure as false. DeleteDirectory empties a
 * directory but keeps the directory itself.
 */
namespace Domain.Core.Common
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Domain.Core;

    internal static class PathUtils
    {
        private const float BytesPerKilobyte = 1024;

        /// <summary>
        /// Files at each level are copied before recursing into subdirectories. An existing target
        /// file is replaced unless overwrite is false, in which case FileInfo.CopyTo throws
        /// IOException.
        /// </summary>
        public static void CopyDirectory(DirectoryInfo sourceDirectoryInfo, DirectoryInfo destinationDirectoryInfo, bool overwrite = true)
        {
            Directory.CreateDirectory(destinationDirectoryInfo.FullName);

            foreach (var file in sourceDirectoryInfo.GetFiles())
            {
                file.CopyTo(Path.Combine(destinationDirectoryInfo.FullName, file.Name), overwrite);
            }

            foreach (var sourceSubDirectoryInfo in sourceDirectoryInfo.GetDirectories())
            {
                var nextTargetSubDir = destinationDirectoryInfo.CreateSubdirectory(sourceSubDirectoryInfo.Name);
                CopyDirectory(sourceSubDirectoryInfo, nextTargetSubDir, overwrite);
            }
        }

        public static bool CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            return CopyAll(diSource, diTarget);
        }

        private static bool CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // A missing source returns false before the target is created.
            if (!source.Exists)
            {
                return false;
            }

            // Check if the target directory exists, if not, create it.
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            try
            {
                // Only an IOException from the file copies at this level becomes false; errors
                // while creating subdirectories still throw.
                foreach (var file in source.EnumerateFiles())
                {
                    file.CopyTo(Path.Combine(target.FullName, file.Name), true);
                }
            }
            catch (IOException)
            {
                return false;
            }

            // All stops at the first false, and because Select is lazy, the remaining
            // subdirectories are then neither created nor copied. A source with no subdirectories
            // returns true.
            return source
                   .EnumerateDirectories()
                   .Select(diSourceSubDir => new { diSourceSubDir, nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name) })
                   .Select(b => CopyAll(b.diSourceSubDir, b.nextTargetSubDir))
                   .All(result => result);
        }

        public static void CreateDirectoryIfNotExists(string outputPath)
        {
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
        }

        public static void DeleteDirectoryIfExists(string outputPath)
        {
            if (Directory.Exists(outputPath))
            {
                Directory.Delete(outputPath, true);
            }
        }

        public static void DeleteFileIfExists(string targetPath)
        {
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }
        }

        public static double ConvertBytesToMegabytes(long bytes)
        {
            // Divides in float, then widens to double. Example: 1572864 bytes gives 1.5.
            return (bytes / BytesPerKilobyte) / BytesPerKilobyte;
        }

        /// <summary>
        /// Succeeds when FileInfo accepts the path string; the file does not need to exist. A null
        /// or rejected path gives false and a null fileInfo.
        /// </summary>
        public static bool TryGetValidatedFilePath(string filePath, out FileInfo fileInfo)
        {
            try
            {
                fileInfo = new FileInfo(filePath);
                return true;
            }
            catch
            {
                fileInfo = null;
                return false;
            }
        }

        public static void CopyFile(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// Deletes every file and subdirectory beneath path but leaves path itself, and a missing
        /// path returns silently. Each subdirectory is emptied by the recursive call first, so the
        /// non-recursive Delete can succeed.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(path);

            if (!directory.Exists)
            {
                return;
            }

            foreach (FileInfo file in directory.EnumerateFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo subDirectory in directory.EnumerateDirectories())
            {
                DeleteDirectory(subDirectory.FullName);
                subDirectory.Delete();
            }
        }
    }
}
