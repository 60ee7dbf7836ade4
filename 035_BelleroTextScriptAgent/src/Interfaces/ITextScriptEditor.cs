using System.Threading.Tasks;
using Domain.Core.TextScripting;

namespace Bellero.UI.Shared.Interfaces
{
    /// <summary>
    /// The view that shows the editor of one script (a screen's, or the global script) and takes the page's UI state
    /// from the script view manager.
    /// </summary>
    public interface ITextScriptEditor
    {
        Context Context { get; }

        bool IsProcessingScript { get; }

        void HandleNavigationCompleted();

        void HandleIsEditorFocused(bool isFocused);

        void HandleSectionSelection(bool isActive);

        void HandleTextEditorStatus(bool isBusy);

        Task PushToUndoStackAsync(TextScriptUndoDescriptionInfo textScriptUndoDescriptionInfo, string payload);

        Task AddLocalVariableAsync(string variableName, string variableType);

        void SetFocusToEditor(bool isMouseDown);

        void ChangeMoveUpDownStatus(bool moveUpStatus, bool moveDownStatus);

        void ChangeFindReplaceStatus(bool isEnabled);
    }
}
