/*
 * Export outcome with an error flag and an information key; Success is one shared instance with no
 * error and no key.
 */
namespace Domain.Core.ImportExport
{
	public class ExportResult
	{
		public static readonly ExportResult Success = new ExportResult(false, null);
		public bool HasError { get; }
		public string InformationKey { get; }

		public ExportResult(bool isErrorMessageKey, string informationKey)
		{
			HasError = isErrorMessageKey;
			InformationKey = informationKey;
		}
	}
}
