/*
 * Turns a database file into a stream of import rows. The constructor opens an IDbReader from the
 * factory using the path and password. EnumerateRowsAsync then walks the table names in the given
 * order. For each table it reads the column names, builds a column map, then reads the rows and
 * wraps each one as RawData sharing that map. A table with no columns or no data yields a single
 * empty placeholder row instead. CurrentPath and Progress change during enumeration, so a consumer
 * reads them between rows; Dispose releases the reader.
 */
using Bellero.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ImportExport
{
    internal class DbImportDataReader : IImportDataReader
    {
        #region Variables

        private readonly string[] _tableNames;

        /// <summary>
        /// Created in the constructor and owned by this instance; Dispose disposes it and clears
        /// the field.
        /// </summary>
        private IDbReader _reader;

        #endregion

        #region Ctor

        /// <summary>
        /// The reader is opened eagerly here, so the file is accessed at construction rather than
        /// at first enumeration.
        /// </summary>
        public DbImportDataReader(string filePath, string[] tableNames, SecureString password, IDbReaderFactory readerFactory)
        {
            FilePath = filePath ?? throw Exceptions.ArgumentNull(nameof(filePath));
            if (readerFactory == null) throw new ArgumentNullException(nameof(readerFactory));
            _reader = readerFactory.GetReader(filePath, password);
            _tableNames = tableNames ?? throw new ArgumentNullException(nameof(tableNames));
        }

        #endregion

        #region Properties

        public string FilePath { get; }

        /// <summary>
        /// Counts the tables whose rows were read, not a fraction. It rises before a table's rows
        /// are yielded, so with tables A and B the rows of A see 1 and the rows of B see 2. A table
        /// returning null columns or null data does not raise it.
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Set before the table's columns are read, so placeholder rows for an empty table also
        /// report that table's name.
        /// </summary>
        public string CurrentPath { get; private set; }

        #endregion

        #region Methods

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _reader?.Dispose();
            _reader = null;
        }

        #endregion

        public async IAsyncEnumerable<RawData> EnumerateRowsAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            #region Collect data

            Progress = 0d;

            foreach (var tableName in _tableNames)
            {
                cancellationToken.ThrowIfCancellationRequested();

                CurrentPath = tableName;
                var rawColumnNames = await _reader.GetColumnNamesAsync(tableName, cancellationToken).ConfigureAwait(false);

                if (rawColumnNames == null)
                {
                    // Null column names give a placeholder with row index 0, no fields and the
                    // default column info, then the next table is read.
                    yield return PrepareRawData(0, Array.Empty<string>(), ImportColumnData.Default);
                    continue;
                }

                var columnInfo = new ImportColumnData(rawColumnNames, PrepareColumns(rawColumnNames));
                var values = await _reader.ReadDataAsync(tableName, cancellationToken).ConfigureAwait(false);

                if (values == null)
                {
                    yield return PrepareRawData(0, Array.Empty<string>(), columnInfo);
                    continue;
                }

                Progress += 1d;
                for (var rowIndex = 0; rowIndex < values.Count; rowIndex++)
                {
                    // Row indexes restart at 0 for every table, and each row in a table shares the
                    // same columnInfo instance.
                    yield return PrepareRawData(rowIndex, values[rowIndex], columnInfo);
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Maps each column name to its position, ignoring case: ["Id","Name"] gives {Id:0,
        /// Name:1}, and looking up "NAME" returns 1. Two names equal apart from case make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        private static IDictionary<string, int> PrepareColumns(IEnumerable<string> fields)
        {
            return fields
                .Select((columnName, index) => new { columnName, index })
                .ToDictionary(column => column.columnName, column => column.index, StringComparer.OrdinalIgnoreCase);
        }

        private static RawData PrepareRawData(int rowIndex, IList<string> fields, ImportColumnData columns)
        {
            return new RawData(rowIndex, fields, columns);
        }
    }
}
