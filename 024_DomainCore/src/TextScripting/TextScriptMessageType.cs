/*
 * Message type names exchanged with the text script editor. Each value is set with nameof, so it
 * equals its own identifier. Renaming a constant therefore changes the text that is sent and
 * matched, and any code comparing against the old literal would stop matching. The names cover
 * data requests, toolbar and focus state, editor status, undo and redo, validation refreshes,
 * event creation and deletion, dialogs, progress reporting and script-to-block conversion.
 */
namespace Domain.Core.TextScripting
{
	public static class TextScriptMessageType
    {
        public const string BlocklyDetails = nameof(BlocklyDetails);

        public const string ScreenToolBar = nameof(ScreenToolBar);

        public const string Intellisense = nameof(Intellisense);

        /// <summary>
        /// ObjectDetails and ObjectDetailsList parallel, by name, the single-text and batch
        /// GetObjectDetailsAsync overloads of ITextScriptService.
        /// </summary>
        public const string ObjectDetails = nameof(ObjectDetails);

        public const string ObjectDetailsList = nameof(ObjectDetailsList);

        public const string VariableType = nameof(VariableType);

        public const string GetLocalizedString = nameof(GetLocalizedString);

        public const string PreVariableCreationInfo = nameof(PreVariableCreationInfo);

        public const string Configurations = nameof(Configurations);

        public const string SupportedTokens = nameof(SupportedTokens);

        public const string ProjectDetails = nameof(ProjectDetails);

        public const string TargetDetails = nameof(TargetDetails);
        
        public const string SaveData = nameof(SaveData);

        public const string VariableCreation = nameof(VariableCreation);

        public const string GlobalToolBar = nameof(GlobalToolBar);

        public const string CopyData = nameof(CopyData);

        public const string Toolchest = nameof(Toolchest);

        public const string DisableMovement = nameof(DisableMovement);
        
        public const string DisableFindAndReplace = nameof(DisableFindAndReplace);

        public const string FeedbackClick = nameof(FeedbackClick);

        public const string NavigateToSearchedItem = nameof(NavigateToSearchedItem);

        public const string Undo = nameof(Undo);

        public const string Redo = nameof(Redo);

        public const string CommunicationTest = nameof(CommunicationTest);

        public const string LanguageChanged = nameof(LanguageChanged);

        public const string EventCreate = nameof(EventCreate);

        public const string EventDelete = nameof(EventDelete);

        public const string Shortcut = nameof(Shortcut);

        /// <summary>
        /// ShowFindWidget and ShowReplaceWidget share their names with TextScriptShortcut members.
        /// Calling ToString on those enum values gives the same text as these strings.
        /// </summary>
        public const string ShowFindWidget = nameof(ShowFindWidget);

        public const string ShowReplaceWidget = nameof(ShowReplaceWidget);

        public const string Validate = nameof(Validate);

        public const string ApplicationGotFocusFromEditor = nameof(ApplicationGotFocusFromEditor);

        public const string IsEditorFocus = nameof(IsEditorFocus);        
        
        public const string ActiveEditorStatus = nameof(ActiveEditorStatus);

        public const string EditorStatus = nameof(EditorStatus);

        public const string IsMouseDown = nameof(IsMouseDown);

        public const string UpdateUndoRedoStack = nameof(UpdateUndoRedoStack);

        /// <summary>
        /// ObjectModified and BlockModeObjectModified are distinct strings, and so are
        /// FeedbackClick, FeedbackClickCompleted and Feedback. A match on one never catches
        /// another.
        /// </summary>
        public const string ObjectModified = nameof(ObjectModified);

        public const string RefreshSections = nameof(RefreshSections);

        public const string RefreshErrors = nameof(RefreshErrors);

        public const string Feedback = nameof(Feedback);

        public const string EditorLoaded = nameof(EditorLoaded);

        public const string LoadingProgress = nameof(LoadingProgress);

        public const string BlockModeObjectModified = nameof(BlockModeObjectModified);

        public const string ReplaceReferenceObject = nameof(ReplaceReferenceObject);

        public const string ShowDialog = nameof(ShowDialog);

        public const string FeedbackClickCompleted = nameof(FeedbackClickCompleted);

        public const string ConvertTextScriptToBlock = nameof(ConvertTextScriptToBlock);

        public const string ProgressBar = nameof(ProgressBar);
    }
}
