using System.Collections.Generic;
using System.Threading.Tasks;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// The undo/redo stack of a screen editor: the canvas pushes the edits made on it, and the
  /// editor's Undo and Redo commands apply them back.
  /// </summary>
  public interface IUndoRedoStackProvider : IEditorExtension
  {
    bool CanUndo(EditorContext context);

    bool CanRedo(EditorContext context);

    Task UndoAsync(EditorContext context);

    Task RedoAsync(EditorContext context);

    /// <summary>
    /// Records an edit that has already been applied.
    /// </summary>
    Task PushDataToStackAsync(UndoRedoDataSet undoRedoDataSet);

    /// <summary>
    /// Adds the elements to the container (the canvas when it is null) as one undoable step,
    /// and selects them when select is true.
    /// </summary>
    Task AddElementsWithCommand(EditorContext context, IContainerElement container, IList<IElement> elements, bool select);
  }
}
