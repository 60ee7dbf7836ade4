namespace Domain.Core.ValidationSystem
{
	/// <summary>
	/// None is 0. Declaration order is not severity order, since two more levels follow Error.
	/// </summary>
	public enum ErrorLevel
    {
        None,
        Information,
        Warning,
        Error,
        WarningButErrorInDownload,
        SecurityWarning
    }
}
