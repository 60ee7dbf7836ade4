/*
 * Base for interactive edits of a single canvas element. Subclasses react to mouse clicks and
 * moves. Commit then turns their work into an undo/redo entry on the canvas's undo stack, or rolls
 * the element back when no entry is produced. The element and its canvas are fixed at
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BelleRo.ScreenDesigner.Core.Editor
{
  public abstract class AdvancedEditExecutor : IAdvancedEditExecutor
  {
    /// <summary>
    /// Set only while RollbackCore runs, so a nested Rollback call made during it returns at once
    /// instead of re-entering.
    /// </summary>
    private bool _rollingBack;

    public AdvancedEditState State {get; protected set;}

    public IElement Element { get; }

    public ScreenCanvas Canvas { get; }

    protected AdvancedEditExecutor(IElement element)
    {
      Element = element ?? throw new ArgumentNullException(nameof(element));
      Canvas = element.GetScreenCanvas();
    }

    public virtual UndoRedoDataSet Commit()
    {
      var dataSet = CommitCore();
      // A null result from CommitCore counts as a cancelled edit: the changes are rolled back and
      // nothing is pushed to the undo stack.
      if (dataSet == null) Rollback(); else PushDataToStack(dataSet);
      return dataSet;
    }
    private void PushDataToStack(UndoRedoDataSet undoRedoDataSet)
    {
      Canvas.GetExtension<IUndoRedoStackProvider>().PushDataToStackAsync(undoRedoDataSet);
    }

    public void Rollback()
    {
      if (_rollingBack) return;
      try
      {
        _rollingBack = true;
        RollbackCore();
      }
      finally
      {
        _rollingBack = false;
      }
    }

    public abstract void ClickMouseButton(Point point, MouseButtonEventArgs e);

    public abstract void MoveMouse(Point point);

    protected abstract UndoRedoDataSet CommitCore();

    protected abstract void RollbackCore();

    protected Point CalculateCoordinateWithoutRotation(Point point, bool abs = true)
    {
      // Maps a canvas point into the element's own coordinate space, which removes the element's
      // rotation. The Visual check runs even when abs is false.
      var visual = Element as Visual;
      if (visual == null) throw new NotSupportedException("Element must be a Visual.");
      if (!abs) return point;

      return Canvas.TransformToDescendant(visual).Transform(point);
    }

    protected Point SnapToGrid(Point point)
    {
      if (Canvas.SnapToGrid)
      {
        point = Canvas.SnapScreenPointToGrid(point);
      }

      return point;
    }
  }
}
