/*
 * Positioning and drag support for designer containers, driven by the container's type and by
 * named script commands. The container's Type string is parsed into ContainerType, and that value
 * decides whether absolute or row/column placement applies. Drags happen in two steps: a preview
 * method calls the container's Test* script with a fresh args object and returns it as a
 * PreviewDragResult, and a later apply call passes that result to the matching Apply* script.
 * Every script call is skipped when the container's Script has no entry under that command name.
 * Before a drag, undo/redo snapshots are built for group containers, and for grid containers
 * through GridHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BRASANO.Core.GraphicObjects.Elements;
using Bellero.Shared.Extensions;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;

namespace BRASANO.Core.GraphicObjects
{
  public static class ContainerExtensions
  {
    /// <summary>
    /// Immutable integer coordinates passed to the MoveTo script. Equality and hashing both use X
    /// and Y, so two instances with the same coordinates are equal and hash alike.
    /// </summary>
    public readonly struct SetPositionArgs : IEquatable<SetPositionArgs>
    {
      public SetPositionArgs(int x, int y)
      {
        X = x;
        Y = y;
      }

      public int Y { get; }
      public int X { get; }

      public bool Equals(SetPositionArgs other)
      {
        return Y == other.Y && X == other.X;
      }

      public override bool Equals(object obj)
      {
        return obj is SetPositionArgs other && Equals(other);
      }

      public override int GetHashCode()
      {
        return HashCode.Combine(Y, X);
      }
    }
    /// <summary>
    /// Result object for a move preview, filled in by the TestMoveTo script and later handed back
    /// to ApplyMoveTo.
    /// </summary>
    public class MoveElementArgs : PreviewDragResult
    {
      public MoveElementArgs(int x, int y)
      {
        X = x;
        Y = y;
      }

      public int X { get; }
      public int Y { get; }
    }
    /// <summary>
    /// Result object for a resize-handle preview, carrying the pointer position truncated to
    /// integers and the handle id.
    /// </summary>
    public class ResizeElementArgs : PreviewDragResult
    {
      public ResizeElementArgs(int x, int y, int handle)
      {
        X = x;
        Y = y;
        Handle = handle;
      }

      public int X { get; }
      public int Y { get; }
      public int Handle { get; }
    }

    /// <summary>
    /// Any element that is not a ContainerGraphicVisual returns false. A type string that does not
    /// parse maps to ContainerType.None, which also returns false.
    /// </summary>
    public static bool DoesSupportAbsolutionPositioning(this IContainerElement container)
    {
      if (!(container is ContainerGraphicVisual gv))
        return false;

      var containerType = GetContainerType(gv);

      switch (containerType)
      {
        case ContainerType.Screen:
        case ContainerType.Tab:
        case ContainerType.Box:
        case ContainerType.Modal:
        case ContainerType.GroupObject:
          return true;

        default:

          return false;
      }

    }
    /// <summary>
    /// Same type set as the overload above, but read from a raw type string; a string that does not
    /// parse returns false.
    /// </summary>
    public static bool DoesSupportAbsolutionPositioning(string containerType)
    {
      if (!containerType.TryParseToEnum<ContainerType>(out var ct))
        return false;

      switch (ct)
      {
        case ContainerType.Screen:
        case ContainerType.Tab:
        case ContainerType.Box:
        case ContainerType.Modal:
        case ContainerType.GroupObject:
          return true;

        default:
          return false;
      }
    }
    public static bool DoesSupportRowColumnPositioning(this ContainerGraphicVisual container)
    {
      var containerType = GetContainerType(container);

      switch (containerType)
      {
        case ContainerType.Grid:
        case ContainerType.CssGrid:
          return true;

        default:

          return false;
      }
    }
    /// <summary>
    /// Unlike the absolute-positioning overload, an empty string throws ArgumentNullException here
    /// instead of returning false.
    /// </summary>
    public static bool DoesSupportRowColumnPositioning(string containerType)
    {
      if (string.IsNullOrEmpty(containerType))
        throw new ArgumentNullException(nameof(containerType));

      if (!containerType.TryParseToEnum<ContainerType>(out var ct))
        return false;

      switch (ct)
      {
        case ContainerType.Grid:
        case ContainerType.CssGrid:
          return true;

        default:
          return false;
      }
    }
    public static ContainerType GetContainerType(this ContainerGraphicVisual container)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      // An unknown or unparsable Type becomes ContainerType.None, so neither support check accepts
      // it.
      return container.Type.TryParseToEnumOrDefault<ContainerType>(ContainerType.None);
    }

    internal static bool SetElementPosition(ContainerGraphicVisual container, IElement element, Point position)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (element == null)
        throw new ArgumentNullException(nameof(element));

      // This early return limits the scripted MoveTo to containers without absolute positioning,
      // such as Grid or CssGrid. Screen, Tab, Box, Modal and GroupObject containers return false
      // here.
      if (DoesSupportAbsolutionPositioning(container))
        return false;

      if (!container.Script.ContainsKey(nameof(Constants.AllowMoveCommands.MoveTo)))
        return false;

      // The casts truncate toward zero, so a position of (12.7, -3.6) becomes (12, -3).
      var args = new SetPositionArgs((int)position.X, (int)position.Y);
      container.Script.Invoke(nameof(Constants.AllowMoveCommands.MoveTo), container, element, args);
      return true;
    }
    internal static PreviewDragResult PreviewMoveElementTo(ContainerGraphicVisual container, PreviewDragArgs args)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (args == null)
        throw new ArgumentNullException(nameof(args));

      // A null result means the container has no TestMoveTo script.
      if (!container.Script.ContainsKey(nameof(Constants.AllowMoveCommands.TestMoveTo)))
        return null;

      var ev = new MoveElementArgs((int)args.Position.X, (int)args.Position.Y);
      container.Script.Invoke(nameof(Constants.AllowMoveCommands.TestMoveTo), container, args.Element, ev);
      // Handled is set after the script returns, whatever the script did, so every non-null
      // preview result is reported as handled.
      ev.Handled = true;
      return ev;
    }
    internal static void MoveElementTo(ContainerGraphicVisual container, IElement element, PreviewDragResult args)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (element == null)
        throw new ArgumentNullException(nameof(element));
      if (args == null)
        throw new ArgumentNullException(nameof(args));

      // Previews whose script left HasChanged false are dropped, and ApplyMoveTo is not called.
      if (!args.HasChanged)
        return;

      if (!container.Script.ContainsKey(nameof(Constants.AllowMoveCommands.ApplyMoveTo)))
        return;

      // The preview result object is passed to the apply script as-is, so any values the test
      // script stored on it are still there.
      container.Script.Invoke(nameof(Constants.AllowMoveCommands.ApplyMoveTo), container, element, args);
    }
    
    internal static PreviewDragResult PreviewMoveElementResizeHandleTo(ContainerGraphicVisual container, PreviewDragArgs args)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (args == null)
        throw new ArgumentNullException(nameof(args));

      if (!container.Script.ContainsKey(nameof(Constants.AllowMoveCommands.TestMoveResizeHandle)))
        return null;


      // HandleId is cast to int so the script gets a plain number for the dragged handle.
      var ev = new ResizeElementArgs((int)args.Position.X, (int)args.Position.Y, (int)args.HandleId);
      container.Script.Invoke(nameof(Constants.AllowMoveCommands.TestMoveResizeHandle), container, args.Element, ev);
      ev.Handled = true;
      return ev;
    }
    internal static void MoveElementResizeHandleTo(ContainerGraphicVisual container, IElement element, PreviewDragResult args)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (args == null)
        throw new ArgumentNullException(nameof(args));

      // As with moves, the apply step runs only if the preview reported a change and the container
      // defines ApplyMoveResizeHandle.
      if (!args.HasChanged)
        return;

      if (!container.Script.ContainsKey(nameof(Constants.AllowMoveCommands.ApplyMoveResizeHandle)))
        return;

      container.Script.Invoke(nameof(Constants.AllowMoveCommands.ApplyMoveResizeHandle), container, element, args);
    }

   
    
    internal static UndoRedoDataCollection PrepareUndoRedoDataForDrag(this ContainerGraphicVisual container, DragInfo dragInfo,
      IList<IElement> elements)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (dragInfo == null)
        throw new ArgumentNullException(nameof(dragInfo));
      if (elements == null)
        throw new ArgumentNullException(nameof(elements));

      // Group containers are checked first and always get a positional snapshot. Other containers
      // return null unless they are Grid or CssGrid, in which case GridHelper builds the data from
      // the drag info.
      switch (container)
      {
        case GroupGraphicVisual ggv:
          return PrepareUndoRedoDataForPositionalPropertyChange(ggv, elements);
        default:
          if (!container.DoesSupportRowColumnPositioning())
            return null;

          return GridHelper.GetUndoRedoDataForDrag(elements, dragInfo);
      }
    }
    internal static UndoRedoDataCollection PrepareUndoRedoDataForPositionalPropertyChange(this ContainerGraphicVisual container, IList<IElement> elements)
    {
      if (container == null)
        throw new ArgumentNullException(nameof(container));
      if (elements == null)
        throw new ArgumentNullException(nameof(elements));

      // Non-group containers return null. For groups, the snapshot is taken from the root group
      // container, not from the given elements list.
      if (!(container is GroupGraphicVisual ggv))
        return null;

      return PrepareUndoRedoDataForPositionalPropertyChange(ggv);
    }
    private static UndoRedoDataCollection PrepareUndoRedoDataForPositionalPropertyChange(GroupGraphicVisual groupGraphicVisual)
    {
      var root = groupGraphicVisual.GetRootGroupContainer();
      // Records Id, Left, Top, Width, Height and Angle for every nested child of the root group,
      // so undo can restore all of them together.
      var undoRedo = new UndoRedoDataCollection(root.EnumerateAllNestedChildren().Select(
        e => new PositionalUndoRedoData(e.Id, e.Left, e.Top, e.Width, e.Height, e.Angle)));
      // The root group's own bounds are added after its children as resize data, without an angle.
      undoRedo.Add(new ResizeByHandleUndoRedoData(root.Id, root.Left, root.Top, root.Width, root.Height));
      return undoRedo;
    }
  }
}
