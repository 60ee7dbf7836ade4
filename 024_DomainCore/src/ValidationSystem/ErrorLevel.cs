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
        SecurityWarning,
        CouldNotContinue,
        Critical,
        ERROR,
        IGNORE,
        Info,
        Informational,
        Mandatory,
        Message,
        MustCorrect,
        NONE,
        NoError,
        Normal,
        Ok,
        PassAsInformation,
        Security,
        Success,
        Valid,
        ValidationError,
        ValidationWarning,
        WARNING,
        WarningAsError,
        Warn,
        Disabled
    }
}
