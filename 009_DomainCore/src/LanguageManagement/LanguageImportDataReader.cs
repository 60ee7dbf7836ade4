using Domain.Core.ImportExport;
using System;
using System.Collections.Generic;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageImportDataReader : CsvImportDataReaderBase
    {
        protected override string FileVersion => "2.0";

        private const string LanguageTableNameRowIdentifier = "Language";
        private const string TempLanguageTableRowIdentifier = "Temp_LanguageTableNameRowIdentifier";

        public LanguageImportDataReader(string filePath, CsvReaderParams csvReaderParams, ICsvReaderFactory readerFactory) : base(filePath, csvReaderParams, readerFactory)
        { }

        /// <summary>
        /// For Language data reader, it will check if the first column is Language or not.
        /// If yes, then it is a header row otherwise it is not.
        /// </summary>
        protected override bool IsHeaderRow(string[] fields)
        {
            // Only an exact, case-sensitive first field of "Language" marks a header row; an empty
            // row never does.
            return fields.Length > default(int) && fields[default] == LanguageTableNameRowIdentifier;
        }

        /// <summary>
        /// It does two things:
        ///     1. Perform validation on column header
        ///     2. Perform any language import specific parsing on the column header
        /// </summary>
        protected override (IDictionary<string, int>, RawData) ValidateAndPrepareColumns(IList<string> fields, int rowIndex)
        {
            //Key -> column name, Value -> Column Index
            var columns = new Dictionary<string, int>(fields.Count, StringComparer.Ordinal);
            var firstColumnName = string.Empty;

            for (var i = 0; i < fields.Count; i++)
            {
                var columnName = fields[i];

                // Blank header cells are skipped, so their column indexes never appear in the map.
                if (string.IsNullOrWhiteSpace(columnName))
                {
                    continue;
                }

                if (columns.ContainsKey(columnName))
                {
                    // A repeated "Language" is tolerated only when the first column was also
                    // "Language", as in the language values row.
                    if (columnName.Equals(LanguageTableNameRowIdentifier, StringComparison.OrdinalIgnoreCase) && firstColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        //we assume the row where first column is Language, then it is a language values row
                        columns.Remove(firstColumnName);
                        // The first "Language" entry is moved to a placeholder key at index 0 so
                        // the repeated column can take the real name with its own index.
                        columns.Add(TempLanguageTableRowIdentifier, default);
                        firstColumnName = TempLanguageTableRowIdentifier;
                        columns.Add(columnName, i);
                        continue;
                    }

                    // Any other duplicate aborts the header with an error; the reported row number
                    // is one-based.
                    return (null, RawData.CreateErrorData(rowIndex, fields, "FILE_IMPORT_FAILED_DUPLICATE_COLUMNS",
                        new object[] { columnName, rowIndex + 1 }));
                }
                
                // Only column 0 records the first name, so a "Language" repeat is accepted only if
                // the row starts with it.
                if (i == default)
                {
                    firstColumnName = columnName;
                }

                columns.Add(columnName, i);
            }

            return (columns, null);
        }
    }
}
