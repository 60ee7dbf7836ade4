namespace Domain.Core.Scripting
{
    /// <summary>
    /// Resource keys of the type warnings reported by the script block checks. Each value is the
    /// key itself, as the error list looks it up.
    /// </summary>
    internal static class WarningMessageConstants
    {
        public const string BUILD_WARNING_INTEGER = nameof(BUILD_WARNING_INTEGER);
        public const string BUILD_WARNING_INVALIDTYPE_PARAMETERBLOCK = nameof(BUILD_WARNING_INVALIDTYPE_PARAMETERBLOCK);
        public const string BUILD_WARNING_MESSAGE_TYPEMISMATCH = nameof(BUILD_WARNING_MESSAGE_TYPEMISMATCH);
    }
}
