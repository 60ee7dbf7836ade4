/*
 * Editor shortcut commands, as passed to SendTextScriptShortCutMessageAsync, with None as the
 * default value 0. Values follow declaration order, so inserting a member renumbers every later
 * one. This matters wherever the values are stored or sent as numbers.
 */
namespace Domain.Core.TextScripting
{
	public enum TextScriptShortcut
    {
        None,
        MovesPositionToPageStart,
        MovesPositionToEndStart,
        SelectTextToStartPage,
        SelectTextToEndPage,
        SelectTextToLineStart,
        SelectTextToLineEnd,
        GoToLineStart,
        GoToLineEnd,
        ShowFindWidget,
        ShowReplaceWidget,
        InsertStartOfDocument,
        InsertStartOfDocumentSelection,
        InsertEndOfDocument,
        InsertEndOfDocumentSelection,
        InsertStartOfLine,
        InsertStartOfLineSelection,
        InsertEndOfLine,
        InsertEndOfLineSelection,
        OpenSearchReplace,
        OpenSearchReplaceExtended
    }
}
