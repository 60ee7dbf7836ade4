/*
 * Adds target-specific counts to ApplicationLimits and checks whether generated output under a
 * root directory fits the inherited ProjectFileSize, measuring sizes in whole PageSize blocks;
 * user-defined limits are not supported on this type.
 */
using System;
using System.Linq;
using System.IO;

namespace Domain.Core.Common
{
    public class TargetLimits : ApplicationLimits, ITargetLimits
    {
        public TargetLimits(IDataChangeTracker dataChangeTracker): base(dataChangeTracker)
        {

        }

        public override UserDefinedLimits UserDefinedLimits
        {
            // Any read throws NotSupportedException, so code holding this object as
            // ApplicationLimits must not read this property.
            get => throw new NotSupportedException();
        }

        public int Converters { get; set; }
        public int Contents { get; set; }
        public int NoOfLoggingRecords { get; set; }
        public int NoOfTargetLoggingRecords { get; set; }
        public int Equipments { get; set; }

        public bool IsGeneratedFileSizeWithinTargetLimit(string generatedFilesRootDirectory)
        {
            double totalSize = 0;
            // Only these two subtrees are counted, each recursively, and a missing one makes
            // EnumerateFiles throw DirectoryNotFoundException. With a PageSize of 4096, a
            // 5000-byte file adds 8192.
            foreach (string subFolder in new[] { "application", Path.Combine("data", "SharedBT") })
            {
                DirectoryInfo folderPath = new DirectoryInfo(Path.Combine(generatedFilesRootDirectory, subFolder));
                // Each file counts as a whole number of PageSize blocks, found by dividing its
                // length by PageSize and rounding up, and an empty file counts as 0.
                totalSize += folderPath.EnumerateFiles("*.*", SearchOption.AllDirectories)
                    .Select(f => (long)f.Length)
                    .Select(actualFileSize => Math.Ceiling(actualFileSize / (double)PageSize) * PageSize)
                    .Sum();
            }
            // A total exactly equal to ProjectFileSize still counts as within the limit.
            return totalSize <= ProjectFileSize;
        }
    }
}
