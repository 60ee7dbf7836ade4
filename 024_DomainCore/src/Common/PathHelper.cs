/*
 * Handles file paths whose segments may carry a numeric order prefix such as "3-Name". It strips
 * those prefixes from a path, splits a single name into name and order, and tests whether a path
 * lies under another. It also lists a directory's files sorted by the prefix numbers instead of
 * plain text. Each of these treats a segment as ordered only when it contains a hyphen and the
 * part before the first hyphen converts to an int.
 */
namespace Domain.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;

    using PropertySystem;

    /// <summary>
    /// Support for creating Catalog Trees in File Explorer hirarchies.
    /// </summary>
    public static class PathHelper
    {
        public const string UserTempDirectoryKey = "UserTempDirectory";
        private static readonly char OrderSeparator = '-';
        public static readonly char[] PathSeparators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        public static string RemoveOrderFromFile(string filePath, string possibleParentRootPath)
        {
            if (filePath == null)
            {
                return null;
            }

            var pathBuilder = new StringBuilder(filePath.Length);

            // The root is copied as-is and then cut from the rest together with the separator
            // after it, so its own segments are never stripped. A filePath equal to the root with
            // nothing after it makes Remove throw ArgumentOutOfRangeException.
            if (possibleParentRootPath != null && filePath.IndexOf(possibleParentRootPath, StringComparison.InvariantCulture) == 0)
            {
                pathBuilder.Append(possibleParentRootPath);

                filePath = filePath.Remove(0, possibleParentRootPath.Length + 1);
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Segments are rejoined with DirectorySeparatorChar, whatever separator they had.
            // Example, if "2" converts to an int: root C:\r with path C:\r\2-Intro-Guide.md gives
            // C:\r\IntroGuide.md. The parts after the prefix are joined with no separator, so
            // inner hyphens are dropped.
            foreach (var name in filePath.Split(PathSeparators))
            {
                if (pathBuilder.Length > 0)
                {
                    pathBuilder.Append(Path.DirectorySeparatorChar);
                }

                var orderAndName = name.Split(OrderSeparator);

                if (orderAndName.Length >= 2 && PrimitiveValueConverter.TryConvert<int>(orderAndName[0], out _))
                {
                    pathBuilder.Append(string.Join(string.Empty, orderAndName, 1, orderAndName.Length - 1));

                    continue;
                }

                pathBuilder.Append(name);
            }

            return pathBuilder.ToString();
        }

        public static (string Name, int Order) GetNameAndOrder(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Example: "3-Setup" gives ("Setup", 3) when "3" converts, and "Readme" gives
            // ("Readme", 0). An order of 0 can therefore also mean there was no prefix.
            var nameParts = fileName.Split('-');

            if (nameParts.Length > 1 && PrimitiveValueConverter.TryConvert<int>(nameParts[0], out var order))
            {
                return (Name: string.Join(string.Empty, nameParts, 1, nameParts.Length - 1), Order: order);
            }

            return (Name: fileName, Order: 0);
        }

        public static bool IsUnder(string filePath, string possibleParentRootPath, params string[] subDirectoriesInHierarchicalOrder)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(possibleParentRootPath))
            {
                return false;
            }

            var expectedPath = possibleParentRootPath;
            if (subDirectoriesInHierarchicalOrder?.Length > 0)
            {
                expectedPath = Path.Combine(possibleParentRootPath, string.Join(Path.DirectorySeparatorChar.ToString(), subDirectoriesInHierarchicalOrder));
            }

            // A case-insensitive character prefix test, not a segment match, so with root C:\r the
            // path C:\rx\f also returns true. Subdirectories are appended in order: root C:\r with
            // "a" and "b" expects C:\r\a\b.
            return filePath.StartsWith(expectedPath, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSame(string parentDirectory, string childPath)
        {
            if (childPath == null)
            {
                throw new ArgumentNullException(nameof(childPath));
            }

            // True when childPath ends with a separator followed by parentDirectory, ignoring
            // case.
            return childPath.EndsWith(Path.DirectorySeparatorChar + parentDirectory, StringComparison.OrdinalIgnoreCase);
        }

        [ExcludeFromCodeCoverage]
        public static IEnumerable<string> EnumerateFilesOrdered(string directory, string searchPattern = "*.*", SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (directory == null)
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var pathComparer = new FileSystemPathComparer();

            // OrderBy is deferred, so listing the files, any exceptions from it and the sort all
            // happen only when the result is iterated.
            return Directory.EnumerateFiles(directory, searchPattern, searchOption).OrderBy(file => file, pathComparer);
        }

        [ExcludeFromCodeCoverage]
        private sealed class FileSystemPathComparer : IComparer<string>
        {
            public int Compare(string pathX, string pathY)
            {
                // Equal paths, or two null paths, return 0 at once. After the null checks, the
                // ordinal result is used only as a tie-break when the order numbers all match.
                var result = string.Compare(pathX, pathY, StringComparison.Ordinal);
                if (result == 0)
                {
                    return 0;
                }

                if (pathX == null)
                {
                    return -1;
                }

                if (pathY == null)
                {
                    return 1;
                }

                using (var orderX = Order(pathX).GetEnumerator())
                using (var orderY = Order(pathY).GetEnumerator())
                {
                    // Walks both order sequences in step, and the first number that differs
                    // decides. If one path runs out of numbers first, it sorts first. Example:
                    // 1-A\10-x and 1-A\2-y give [1,10] and [1,2], so 2-y sorts before 10-x, even
                    // though ordinal order puts "10" first.
                    while (orderX.MoveNext())
                    {
                        var pathOrderX = orderX.Current;
                        if (orderY.MoveNext())
                        {
                            var pathOrderY = orderY.Current;

                            var orderResult = pathOrderX.CompareTo(pathOrderY);

                            if (orderResult == 0)
                            {
                                continue;
                            }

                            return orderResult;
                        }

                        return 1;
                    }

                    if (orderY.MoveNext())
                    {
                        return -1;
                    }

                    return result;
                }
            }

            /// <summary>
            /// Yields only for prefixed segments, so the comparer matches the nth numbered segment
            /// of each path, not the nth path segment.
            /// </summary>
            private static IEnumerable<int> Order(string path)
            {
                foreach (var pathName in path.EnumerateSubstring(PathHelper.PathSeparators, false))
                {
                    var orderAndName = pathName.Split(OrderSeparator);
                    if (orderAndName.Length > 1 && PrimitiveValueConverter.TryConvert<int>(orderAndName[0], out var pathOrder))
                    {
                        yield return pathOrder;
                    }
                }
            }
        }
    }
}
