namespace Domain.Core.LanguageSystem
{
    /// <summary>
    /// Texts that the script block checks put into message parameters. The domain layer holds type
    /// names in one language only, so a name is handed on as it is and the error list that shows the
    /// message formats it; a missing name becomes an empty text so the message never shows "null".
    /// </summary>
    internal static class MultiLingualHelper
    {
        internal static string GetMultiLingualText(string text)
        {
            return text ?? string.Empty;
        }
    }
}
