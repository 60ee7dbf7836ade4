namespace Bellero.TextScriptAgent.Common
{
    /// <summary>
    /// Payload of the LanguageChanged message: the application language the editor shows its texts in.
    /// </summary>
    public class TextScriptLanguage
    {
        public TextScriptLanguage(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }

    /// <summary>
    /// Payload of ActiveEditorStatus: whether a section of the editor is selected.
    /// </summary>
    internal class TextScriptSectionSelectionStatus
    {
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Payload of DisableMovement: "Enable", "EnableMoveUp", "EnableMoveDown" or anything else for neither.
    /// </summary>
    internal class TextScriptMoveUpDownEnableInfo
    {
        public string Status { get; set; }
    }

    /// <summary>
    /// Payload of DisableFindAndReplace.
    /// </summary>
    internal class TextScriptFindReplaceEnableInfo
    {
        public bool IsDisable { get; set; }
    }

    /// <summary>
    /// Payload of EditorStatus: whether the editor is still processing a script.
    /// </summary>
    internal class TextEditorStatus
    {
        public bool IsBusy { get; set; }
    }

    /// <summary>
    /// Payload of ShowDialog: the localization keys of the dialog's title and message.
    /// </summary>
    internal class TextEditorShowDialog
    {
        public string MessageHead { get; set; }

        public string? MessageKey { get; set; }
    }

    /// <summary>
    /// Payload of ProgressBar: IsStart starts a progress with the localization keys of its header and message, false
    /// ends it.
    /// </summary>
    internal class TextEditorProgressBar
    {
        public bool IsStart { get; set; }

        public string Header { get; set; }

        public string Message { get; set; }
    }
}
