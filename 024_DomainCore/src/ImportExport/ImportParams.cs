/*
 * Import settings: a required file path and store info, the file type, an optional progress
 * reporter, and a separator and options.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.ImportExport
{
	public class ImportParams
	{
		public ImportParams(string filePath, ImportFileType fileType, StoreInfo storeInfo, ProgressReporter progressReporter)
		{
			FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
			FileType = fileType;
			StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
			ProgressReporter = progressReporter;
		}

		public string FilePath { get; }
		public ImportFileType FileType { get; }
		public StoreInfo StoreInfo { get; }
		/// <summary>
		/// ImportOption defaults to adding to existing data, while OperationOption starts at the
		/// enum's default value.
		/// </summary>
		public ImportOption ImportOption { get; set; } = ImportOption.AddToExisting;
		public ProgressReporter ProgressReporter { get; }
		public AddOperationOption OperationOption { get; set; }
		public string Separator { get; set; }
	}
}
