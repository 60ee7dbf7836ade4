/*
 * Chooses the reader for an import path. An existing file gets a single-file CsvReader, an
 * existing directory gets a FolderCsvReader that reads its files in turn, and anything else is
 * rejected with ArgumentException. Both arguments are checked for null first, and the file test
 * runs before the directory test. The chosen reader receives the same CsvReaderParams unchanged.
 */
using System;
using System.IO;
using Bellero.Core.Annotations;
using Domain.Core.ImportExport;

namespace Bellero.Core.ImportReaderWriter
{
    public class CsvReaderFactory : ICsvReaderFactory
    {
        public ICsvReader CreateReader(
            [NotNull] string path,
            CsvReaderParams csvReaderParams
        )
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (csvReaderParams == null)
            {
                throw new ArgumentNullException(nameof(csvReaderParams));
            }

            if (File.Exists(path))
            {
                return CreateFileReader(path, csvReaderParams);
            }

            if (Directory.Exists(path))
            {
                return CreateFolderReader(path, csvReaderParams);
            }

            throw new ArgumentException("Unsupported path.", nameof(path));
        }

        private static ICsvReader CreateFileReader(
            string path,
            CsvReaderParams csvReaderParams
        )
        {
            return new CsvReader(path, csvReaderParams);
        }

        private static ICsvReader CreateFolderReader(
            string path,
            CsvReaderParams csvReaderParams
        )
        {
            return new FolderCsvReader(path, csvReaderParams);
        }
    }
}
