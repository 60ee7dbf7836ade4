/*
 * Reply data for ProjectDetails: brand, version and script settings.
 * TextScriptEditorInitMessageHelper fills these from project settings, reading under the three key
 * constants below.
 */
namespace Bellero.TextScriptAgent.Common
{
    internal class TextScriptProjectDetails
    {
        public string Brand { get; set; }

        public TextScriptProjectSettings ProjectSettings { get; set; }

        public string Version { get; set; }
    }

    internal class TextScriptProjectSettings
    {
        internal const string ScriptsAutoFormat = "Scripts.AutoFormat";
        internal const string ScriptsFontSize = "Scripts.FontSize";
        internal const string ScriptsColorTheme = "Scripts.ColorTheme";

        public bool AutoFormat { get; set; }

        public int FontSize { get; set; }

        public string Theme { get; set; }
    }
}
