/*
 * Reads logging CSV files through the base CSV reader. A row whose first cell is "RowType" is
 * treated as the column header, the same row the exporter writes, and the file version is "2.0".
 */
using Domain.Core.ImportExport;

namespace Domain.Core.DataLoggingManagement.ImportExport
{
    internal class LoggingImportDataReader : CsvImportDataReaderBase
    {
        public LoggingImportDataReader(string filePath, CsvReaderParams csvReaderParams, ICsvReaderFactory readerFactory) 
            : base(filePath, csvReaderParams, readerFactory)
        { }

        protected override bool IsHeaderRow(string[] fields)
        {
            return fields.Length > 0 && fields[0] == "RowType";
        }

        protected override string FileVersion => "2.0";
    }
}
