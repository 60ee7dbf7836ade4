/*
 * Holds the keys for progress and status texts shown while data is prepared, saved, imported and
 * exported, and while language table and text conflicts are resolved, along with keys for limit,
 * duplicate-name and invalid-ID messages. Only the key string reaches callers, and the name often
 * differs from it, for example ReadingFile maps to TXT_IMPORT_READING_FILE.
 */
using System.Data.Common;

namespace Domain.Core.Common
{
	/// <summary>
	/// Static class holiding localization texts
	/// </summary>
	public static class LocalizationTexts
	{
		public const string PreparingData = "PREPARING_DATA";
		public const string SavingData = "SAVING_DATA";

		public const string FinalizingChanges = "FINALIZING_CHANGES";

		public const string VariablesNotPasted = "INFO_VARIABLES_NOTPASTED";

		public const string ReadingFile = "TXT_IMPORT_READING_FILE";

		public const string ValidatingFileData = "TXT_IMPORT_VALIDATING_FILE_DATA";

		public const string FetchingExistingRecords = "TXT_IMPORT_FETCHING_EXISTING_RECORDS";

		/// <summary>
		/// Exporting keeps the TXT_IMPORT_ prefix in its string.
		/// </summary>
		public const string Exporting = "TXT_IMPORT_EXPORTING";

		public const string ResolvingTableConflict = "TXT_RESOLVING_TABLE_CONFLICT";
		public const string ResolvingTextConflict = "TXT_RESOLVING_TEXT_CONFLICT";

		public const string PrepareImportData = "TXT_PREPARE_IMPORT_DATA";
		public const string NoTableExist = "TXT_NO_TABLE_EXISTS";

		public const string TableReachedLimit = "TXT_LANG_TABLE_MAX_LIMIT_REACHED";
		public const string TextReachedLimit = "TXT_LANG_TEXT_MAX_LIMIT_REACHED";

		public const string TableNamesAreDuplicated = "TXT_DUPLICATE_TABLE_NAMES";

		public const string TableNamesAreInvalid = "TXT_INVALID_TABLE_NAMES";

		public const string InValidTableId = "TXT_INVALID_TABLE_ID";

		public const string InValidTextId = "TXT_INVALID_TEXT_ID";
	}
}
