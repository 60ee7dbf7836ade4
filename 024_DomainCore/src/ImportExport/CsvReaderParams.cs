namespace Domain.Core.ImportExport
{
	/// <summary>
	/// Options for reading CSV files, including handling of quoted fields in data exported by older
	/// versions.
	/// </summary>
	public class CsvReaderParams
	{
		/// <summary>
		/// Gets or sets a value indicating whether data fields (besides the first) contain quotes for data previously exported.
		/// Kept for backwards compatibility. When data was imported from CSV in older EasyBuilder versions the first and following 
		/// data fields had double quotes for leading and trailing quotes that included leading and trailing spaces from the data. 
		/// The change was made because leading and trailing quotes are now included in the export data to support strings with leading spaces.
		/// </summary>
		/// <value>
		///   <c>true</c> if first field doesn't have quotes; otherwise, <c>false</c>.
		/// </value>
		public bool HasFieldsEnclosedInQuotesForOld { get; set; }
	}
}
