namespace Bellero.Core
{
    /// <summary>
    /// Resource keys of the "Bellero.Project.Localization" resource set used by the shell's
    /// messages.
    /// </summary>
    public static class ProjectLocalizationKeys
    {
        public const string ErrorMessage = "ERROR_MESSAGE";
    }
}
