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
        // The other names the code gives the levels, joined to them: no error (an entry that only clears an earlier
        // one), information, warning, error, an error in download only, a security warning.
        CouldNotContinue = Error,
        Critical = Error,
        ERROR = Error,
        IGNORE = None,
        Info = Information,
        Informational = Information,
        Mandatory = Error,
        Message = Information,
        MustCorrect = Error,
        NONE = None,
        NoError = None,
        Normal = None,
        Ok = None,
        PassAsInformation = Information,
        Security = SecurityWarning,
        Success = None,
        Valid = None,
        ValidationError = Error,
        ValidationWarning = Warning,
        WARNING = Warning,
        WarningAsError = WarningButErrorInDownload,
        Warn = Warning,
        Disabled = SecurityWarning + 1
    }
}
