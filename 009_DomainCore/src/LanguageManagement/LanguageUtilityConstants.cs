namespace Domain.Core.LanguageManagement
{
    /// <summary>
    /// Limits used when no user-defined language limits are set.
    /// </summary>
    internal static class LanguageUtilityConstants
    {
        public const int DefaultTableLimit = 16;
        public const int DefaultTextLimit = 32767;
    }
}
