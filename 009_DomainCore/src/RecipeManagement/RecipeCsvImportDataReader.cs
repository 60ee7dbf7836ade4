/*
 * Reads recipe CSV files as format version 2.0, telling header rows apart by their first cell and
 * mapping each named column of a header to its position. Blank column names are skipped, but the
 * other columns keep their original index. A header whose first cell is "TypeRI" is mapped by that
 * cell alone. A column name that appears twice in one header turns the row into error data instead
 * of a column map.
 */
using System.Collections.Generic;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement {
    internal class RecipeCsvImportDataReader : CsvImportDataReaderBase {
        public RecipeCsvImportDataReader(string filePath, CsvReaderParams csvReaderParams, ICsvReaderFactory readerFactory)
            : base(filePath, csvReaderParams, readerFactory) { }

        protected override string FileVersion => "2.0";

        protected override (IDictionary<string, int> indexByField, RawData errorData) ValidateAndPrepareColumns(IList<string> fields, int rowIndex) {
            var validColumns = new Dictionary<string, int>(fields.Count, System.StringComparer.Ordinal);

            for (int fieldIndex = 0; fieldIndex < fields.Count; fieldIndex++) {
                var field = fields[fieldIndex];

                if (string.IsNullOrWhiteSpace(field)) {
                    continue;
                }

                // A "TypeRI" header ends the scan at once and maps only that column. For
                // ["TypeRI","A","A"] the result is {TypeRI: 0}, and the repeated "A" is not
                // reported.
                if (fieldIndex == 0 && field is "TypeRI") {
                    validColumns.Add(field, fieldIndex);
                    return (validColumns, null);
                }

                if (validColumns.ContainsKey(field)) {
                    // The error data carries the duplicated name and the one-based row number, so
                    // rowIndex 0 is reported as row 1.
                    return (null, RawData.CreateErrorData(rowIndex, fields, "FILE_IMPORT_FAILED_DUPLICATE_COLUMNS", field, rowIndex + 1));
                }

                validColumns.Add(field, fieldIndex);
            }

            return (validColumns, null);
        }
        protected override bool IsHeaderRow(string[] fields) {
            // The `or` patterns all apply to fields[0], so the length check guards every one of
            // them.
            return fields.Length > 0 && fields[0] is "TypeRG" or "TypeI" or "TypeIR" or "TypeR" or "TypeRI";
        }
    }
}
