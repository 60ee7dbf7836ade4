using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  /// <summary>
  /// Undo/redo stack of one screen editor. An entry is an edit recorded as an
  /// <see cref="UndoRedoDataSet"/> or the elements added through <see cref="AddElementsWithCommand"/>.
  /// Undoing or redoing an entry selects the elements it changed; a new entry clears the redo
  /// stack.
  /// </summary>
  public class UndoRedoStackProvider : EditorExtensionBase, IUndoRedoStackProvider
  {
    private readonly Stack<IEntry> _undoStack = new Stack<IEntry>();
    private readonly Stack<IEntry> _redoStack = new Stack<IEntry>();

    public bool CanUndo(EditorContext context) => _undoStack.Count > 0;

    public bool CanRedo(EditorContext context) => _redoStack.Count > 0;

    public Task UndoAsync(EditorContext context)
    {
      if (context == null) throw new ArgumentNullException(nameof(context));
      if (_undoStack.Count == 0) return Task.CompletedTask;

      var entry = _undoStack.Pop();
      context.SelectedItems.SelectOnly(entry.Undo(context.ScreenCanvas));
      _redoStack.Push(entry);
      return Task.CompletedTask;
    }

    public Task RedoAsync(EditorContext context)
    {
      if (context == null) throw new ArgumentNullException(nameof(context));
      if (_redoStack.Count == 0) return Task.CompletedTask;

      var entry = _redoStack.Pop();
      context.SelectedItems.SelectOnly(entry.Redo(context.ScreenCanvas));
      _undoStack.Push(entry);
      return Task.CompletedTask;
    }

    public Task PushDataToStackAsync(UndoRedoDataSet undoRedoDataSet)
    {
      if (undoRedoDataSet == null) throw new ArgumentNullException(nameof(undoRedoDataSet));

      Push(new DataSetEntry(undoRedoDataSet));
      return Task.CompletedTask;
    }

    public Task AddElementsWithCommand(EditorContext context, IContainerElement container, IList<IElement> elements, bool select)
    {
      if (context == null) throw new ArgumentNullException(nameof(context));
      if (elements == null) throw new ArgumentNullException(nameof(elements));

      var entry = new AddedElementsEntry(container?.Children ?? context.ScreenCanvas.Children, elements);
      entry.Redo(context.ScreenCanvas);
      // Selected at once, as the clone drag reads the new selection right after this call.
      if (select) context.SelectedItems.SelectOnly(elements);

      Push(entry);
      return Task.CompletedTask;
    }

    private void Push(IEntry entry)
    {
      _undoStack.Push(entry);
      _redoStack.Clear();
    }

    private interface IEntry
    {
      /// <summary>Reverts the entry and returns the elements to select.</summary>
      IList<IElement> Undo(ScreenCanvas screenCanvas);

      /// <summary>Applies the entry again and returns the elements to select.</summary>
      IList<IElement> Redo(ScreenCanvas screenCanvas);
    }

    private sealed class DataSetEntry : IEntry
    {
      private readonly UndoRedoDataSet _dataSet;

      public DataSetEntry(UndoRedoDataSet dataSet) => _dataSet = dataSet;

      public IList<IElement> Undo(ScreenCanvas screenCanvas) => _dataSet.ApplyUndoData(screenCanvas, out _);

      public IList<IElement> Redo(ScreenCanvas screenCanvas) => _dataSet.ApplyRedoData(screenCanvas, out _);
    }

    /// <summary>
    /// Undo removes the elements from the collection they were added to and redo adds them again.
    /// </summary>
    private sealed class AddedElementsEntry : IEntry
    {
      private readonly ElementCollection _collection;
      private readonly IList<IElement> _elements;

      public AddedElementsEntry(ElementCollection collection, IList<IElement> elements)
      {
        _collection = collection;
        _elements = elements;
      }

      public IList<IElement> Undo(ScreenCanvas screenCanvas)
      {
        _collection.RemoveAll(_elements);
        return Array.Empty<IElement>();
      }

      public IList<IElement> Redo(ScreenCanvas screenCanvas)
      {
        _elements.DoForAll(_collection.Add);
        return _elements;
      }
    }
  }
}
