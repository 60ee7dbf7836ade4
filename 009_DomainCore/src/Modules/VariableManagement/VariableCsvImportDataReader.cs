/*
 * Reads variable CSV import files through the shared base reader, declaring file version 2.0 and
 * recognising a header row by a first field of RowType.
 */
using Domain.Core.ImportExport;

namespace Domain.Core.Modules.VariableManagement
{
	class VariableCsvImportDataReader : CsvImportDataReaderBase
	{
		public VariableCsvImportDataReader(string filePath, CsvReaderParams csvReaderParams, ICsvReaderFactory readerFactory)
			: base(filePath, csvReaderParams, readerFactory)
		{ }

		protected override string FileVersion => "2.0";

		protected override bool IsHeaderRow(string[] fields)
		{
			return fields.Length > 0 && fields[0] == "RowType";
		}
	}
}
