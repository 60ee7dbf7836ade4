/*
 * Carries the outcome of a context menu command: an optional handle index to select and undo/redo
 * data.
 */
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class ContextMenuItemCommandResult
    {
        public int? HandleIndexToSelect { get; set; }
        public UndoRedoDataSet UndoRedoDataSet { get; set; }
    }
}
