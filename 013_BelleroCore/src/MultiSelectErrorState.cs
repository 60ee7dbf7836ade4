namespace Bellero.Core
{
    /// <summary>
    /// Defines the error states of a multi selection update.
    /// </summary>
    public enum MultiSelectErrorState
    {
        /// <summary>
        /// Zero is the default, so an unset state reads as no error.
        /// </summary>
        None = 0,
        NotSupported = 1,
        MoreThanAllowedLimit = 2
    }
}
