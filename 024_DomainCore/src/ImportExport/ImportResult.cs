/*
 * Immutable outcome of an import. It holds a status code, flags for imported, errors and warnings,
 * a log file path, an optional information key with parameters, and the summary of items.
 */
using System.Collections.Generic;

namespace Domain.Core.ImportExport
{
	public class ImportResult
	{
		public ImportResult(ImportSummary importSummary, int status, bool imported, bool hasError, bool hasWarnings, string logFile, string informationKey = null, IList<object> informationParams = null)
		{
			ImportSummary = importSummary;
			Status = status;
			Imported = imported;
			HasError = hasError;
			HasWarnings = hasWarnings;
			LogFile = logFile;

			InformationKey = informationKey;
			InformationParams = informationParams;
		}

		public int Status { get; }
		public bool Imported { get; }
		public string LogFile { get; }
		public bool HasError { get; }
		public bool HasWarnings { get; }

		public string InformationKey { get; }

		public IList<object> InformationParams { get; }

		public ImportSummary ImportSummary { get; }

		/// <summary>
		/// A cancelled import has status code 1, nothing imported, no errors, no warnings, no log
		/// file and an empty summary.
		/// </summary>
		public static ImportResult Cancel()
		{
			return new ImportResult(new ImportSummary(), 1, false, false, false, null);
		}
	}
}
