namespace BelleRo.ScreenDesigner.Core.Editor;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using Helpers;

#nullable enable

/// <summary>
/// Provides drag/resize/move handling for <see cref="ScreenCanvas"/> elements.
/// </summary>
public sealed partial class ScreenCanvas
{
    /// <summary>
    /// Constant with value 2.
    /// </summary>
    private const int TwoPixels = 2;

    /// <summary>
    /// Collects arrow-key edits until they are pushed as one undo step; null when nothing is
    /// pending.
    /// </summary>
    private ArrowKeyActionInfo? _arrowKeyActionInfo;

    /// <summary>
    /// Detects whether the modifier key combination for resizing is pressed and returns the delta value.
    /// </summary>
    /// <param name="delta">The amount of movement to be applied on arrow key down.</param>
    /// <returns>True, when resize modifier key combination is pressed, otherwise, false.</returns>
    private bool IsResizeModifier(out int delta)
    {
        // Resize - SHIFT key - // 1 px
        // Grid Resize - Control+Shift - // GridSize.TotalPixelsWithThickness
        switch (Keyboard.Modifiers)
        {
            case ModifierKeys.Shift:
                {
                    delta = 1;
                    return true;
                }

            case ModifierKeys.Shift | ModifierKeys.Control:
                {
                    // With Ctrl+Shift each press resizes by the grid width, also for vertical
                    // keys. Example: a 20x20 grid gives 20.
                    delta = GridSize.Width.RoundToInt();
                    return true;
                }
        }

        delta = 0;
        return false;
    }

    /// <summary>
    /// Detects whether the modifier key combination for moving an element is pressed and returns the delta value.
    /// </summary>
    /// <param name="delta">The amount of movement to be applied on arrow key down.</param>
    /// <returns>True, when move modifier key combination is pressed, otherwise, false.</returns>
    private bool IsMoveModifier(out int delta)
    {
        // Move - Default - 1 px - No modifiers - just arrow keys
        // Grid Move - Controle - // GridSize.TotalPixelsWithThickness
        switch (Keyboard.Modifiers)
        {
            // Resize modifiers are checked first in HandleMoveKeys, so Shift never reaches this
            // switch.
            case ModifierKeys.None:
                {
                    delta = 1;
                    return true;
                }

            case ModifierKeys.Control:
                {
                    delta = GridSize.Width.RoundToInt();
                    return true;
                }
        }

        delta = 0;
        return false;
    }

    /// <summary>
    /// Retrieves the undo/redo data based on the movement type.
    /// </summary>
    /// <returns>The <see cref="Extensions.UndoRedoDataCollection" /> information required for undo/redo operation caused due to drag.</returns>
    private UndoRedoDataCollection PrepareUndoRedoDataForArrowKey(ArrowKeyActionInfo arrowKeyActionInfo, IContainerElement? parent)
    {
        // The parent may supply its own data for position changes; otherwise default move or
        // resize data is taken from the current bounds.
        var undoRedoDataFromParent = parent?.PrepareUndoRedoDataForElementPositionalPropertyChange(SelectedItems);
        if (undoRedoDataFromParent?.Count > 0)
        {
            return undoRedoDataFromParent;
        }

        // Favor resizing over the default handle based processing.
        return new UndoRedoDataCollection(SelectedItems.Count,
            SelectedItems.Select(e => arrowKeyActionInfo.IsResize
                ? (UndoRedoData)new ResizeByHandleUndoRedoData(e.Id, e.Left, e.Top, e.Width, e.Height)
                : new MoveUndoRedoData(e.Id, e.Left, e.Top)));
    }

    /// <summary>
    /// Increases the width.
    /// </summary>
    /// <param name="delta">The amount of increment.</param>
    private void IncreaseWidth(int delta)
    {
        // Elements that cannot be resized are skipped, so a mixed selection only resizes some
        // items.
        foreach (var element in SelectedItems.Where(e => e.IsResizable))
        {
            // The width is clamped to the element limits; when the clamped width equals the old
            // width, position and size stay as they are.
            var width = CoerceWidth(element, element.ActualWidth + delta);

            if (width == element.ActualWidth)
            {
                continue;
            }

            // Left is moved by half the change, so the element grows around its centre. Example:
            // 100 to 110 moves Left 5 to the left.
            element.Left = element.X + (element.ActualWidth - width) / 2;
            element.Width = width;
        }
    }

    /// <summary>
    /// Increases the height.
    /// </summary>
    /// <param name="delta">The amount of increment.</param>
    private void IncreaseHeight(int delta)
    {
        foreach (var element in SelectedItems.Where(e => e.IsResizable))
        {
            var height = CoerceHeight(element, element.ActualHeight + delta);

            if (height == element.ActualHeight)
            {
                continue;
            }

            element.Top = element.Y + (element.ActualHeight - height) / 2;
            element.Height = height;
        }
    }

    /// <summary>
    /// Moves the horizontally.
    /// </summary>
    /// <param name="delta">The amount of movement.</param>
    private void MoveHorizontally(int delta)
    {
        foreach (var element in SelectedItems.Where(e => e.IsMovable))
        {
            // A null Left counts as 0.
            element.Left = element.Left.GetValueOrDefault() + delta;
        }
    }

    /// <summary>
    /// Moves the vertically.
    /// </summary>
    /// <param name="delta">The amount of movement.</param>
    private void MoveVertically(int delta)
    {
        foreach (var element in SelectedItems.Where(e => e.IsMovable))
        {
            element.Top = element.Top.GetValueOrDefault() + delta;
        }
    }

    private static int CoerceWidth(IElement element, int width)
    {
        // With no limits the range is 1 up to int.MaxValue, so a size never goes below 1.
        return Math.Max(element.MinWidth ?? 1, Math.Min(element.MaxWidth ?? int.MaxValue, width));
    }

    private static int CoerceHeight(IElement element, int height)
    {
        return Math.Max(element.MinHeight ?? 1, Math.Min(element.MaxHeight ?? int.MaxValue, height));
    }

    /// <summary>
    /// Clones the drag info.
    /// </summary>
    private IElement? CloneIfRequired()
    {
        // Clone only works when none of the items are non movable
        if (SelectedItems.ImmovableObjectCount > 0)
        {
            return null;
        }

        // ModifierKeys.None turns cloning off.
        var modifier = CloneModifierKey;
        if (modifier == ModifierKeys.None)
        {
            return null;
        }

        // The keys must match exactly; extra modifiers held together with the clone key prevent
        // the clone.
        if (Keyboard.Modifiers != modifier)
        {
            return null;
        }

        var handleId = _dragInfo.HitTestInfo.HandleId;
        // Point-editing handles never clone the element.
        if (handleId == HandleId.MovePoint || handleId == HandleId.AddHandleAndMove)
        {
            return null;
        }

        return CloneAndSelect();
    }

    private IElement? CloneAndSelect()
    {
        var factory = GetExtension<IElementFactory>();
        if (factory is null)
        {
            return null;
        }

        var elementTypes = new List<string>(SelectedItems.Count);
        elementTypes.AddRange(SelectedItems.Select(e => e.Type));
        var context = GetContext();
        // The factory may refuse the element types, and then the drag goes on with the originals.
        if (!factory.CanAdd(context, elementTypes))
        {
            return null;
        }

        // The index of the hit element is taken before copying, so the matching copy can be found
        // again.
        var index = SelectedItems.IndexOf(_dragInfo.HitTestInfo.Element!);

        var elements = factory.CreateCopy(context, SelectedItems);
        if (elements == null)
        {
            return null;
        }

        // The copies go into the parent of the first selected item, whatever the parent of the
        // others.
        var parentContainer = SelectedItems[0].GetParent();
        var undoRedoStackProvider = GetExtension<IUndoRedoStackProvider>();
        if (undoRedoStackProvider is null)
        {
            SelectedItems.Clear();
            elements.DoForAll(e =>
            {
                if (parentContainer == null)
                {
                    Children.Add(e);
                }
                else
                {
                    parentContainer.Children.Add(e);
                }
            });
            SelectedItems.AddRange(elements);
        }
        else
        {
            // The command path must select the new elements itself; the index lookup below depends
            // on it.
            undoRedoStackProvider?.AddElementsWithCommand(GetContext(), parentContainer, elements, true);
        }

        // The copy at the same index becomes the drag target; it is null when the selection is
        // shorter.
        return SelectedItems.ElementAtOrDefault(index);
    }

    /// <summary>
    /// Called before the <see cref="E:System.Windows.FrameworkElement.MouseWheel" /> event occurs.
    /// </summary>
    /// <param name="e">The data for the event.</param>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        ZoomPanController.HandleMouseWheel(e);
        base.OnMouseWheel(e);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseEnter" /> attached event is raised on this element. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">The MouseEventArgs that contains the event data.</param>
    protected override void OnMouseEnter(MouseEventArgs e)
    {
        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        ShowCursorLineIfRequired();

        if (!string.IsNullOrEmpty(AdvancedEditManager.Instance.ToolName))
        {
            // Entering with an active tool clears the selection, so hover selection starts empty.
            SelectedItems.Clear();
        }

        base.OnMouseEnter(e);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseLeave" /> attached event is raised on
    /// this element. Implement this method to add class handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        HideCursorLine();
        base.OnMouseLeave(e);
    }

    /// <summary>
    /// Called before the <see cref="E:System.Windows.UIElement.MouseDown" /> event occurs.
    /// </summary>
    /// <param name="e">Event arguments generated from the mouse left button event.</param>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        // The controller gets no mouse-down during handle editing, so it cannot start a pan.
        if (!_secondarySelectionLayer.Enabled)
        {
            ZoomPanController.HandleMouseDown(e);
        }

        base.OnMouseDown(e);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseDown" /> attached event reaches an
    /// element in its route that is derived from this class. Implement this method to
    /// add class handling for this event.
    /// </summary>
    /// <param name="e">Provides data about the event.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        if (PresentationSource.FromVisual(this) is null)
        {
            // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
            return;
        }

        if (AdvancedEditManager.Instance.HasExecutor && ReferenceEquals(AdvancedEditManager.Instance.CurrentCanvas, this))
        {
            AdvancedEditManager.Instance.HandleMouseButtonEvent(e.GetPosition(this), e);
            return;
        }

        // With an active tool, a click creates a new element at the mouse instead of selecting.
        if (!string.IsNullOrEmpty(AdvancedEditManager.Instance.ToolName))
        {
            InitializeAdvancedExecutorForTool(e, AdvancedEditManager.Instance.ToolName);
            return;
        }

        if (!_secondarySelectionLayer.Enabled && ZoomPanController.HandleMouseLeftButtonDown(e))
        {
            return;
        }

        // Cleared first; a click on an already selected item sets it again in PerformSingleSelect.
        _showSecondarySelection = false;
        if (!IsDragging)
        {
            e.Handled = true;
            Focus();

            // The origin is saved in control and screen coordinates; moves are measured against
            // it.
            _dragInfo = new DragInfo { OriginDragPoint = e.GetPosition(this) };
            _dragInfo.PreviousDragScreenPosition = _dragInfo.OriginDragScreenPosition = PointToScreen(_dragInfo.OriginDragPoint);
            _dragInfo.HitTestInfo = GetHitTestInfo(_dragInfo.OriginDragPoint);
            // Selection changes before capture and before IsDragging is set.
            PerformSelection(_dragInfo);

            // Capture makes sure that mouse-up and moves outside the control still reach this
            // drag.
            CaptureMouse();
            PerformHandleMouseDownAction();
            // Set last, so the IsDragging change handler sees _dragInfo complete.
            IsDragging = true;
        }

        base.OnMouseLeftButtonDown(e);
    }

    private void InitializeAdvancedExecutorForTool(MouseEventArgs e, string toolName)
    {
        var factory = GetExtension<IElementFactory>();
        if (factory is null)
        {
            return;
        }

        // The new element goes into the container under the mouse and is placed in that
        // container's coordinates.
        var parentContainer = GetContainerFromPosition(e.GetPosition(this));
        var positionToDraw = e.GetPosition(Container);
        positionToDraw = PointToContainer(parentContainer, positionToDraw);
        if (SnapToGrid)
        {
            SnapPointToGrid(ref positionToDraw);
        }

        var element = factory.CreateElementFromTool(GetContext(), toolName, positionToDraw, parentContainer);
        parentContainer.Children.Add(element);

        /* Setup up for retrieving custom handles. */
        var handlePath = element.GetPathHandler();
        // An element with no extra handles is added without starting continuous point entry.
        var handles = handlePath?.GetAdditionalHandles()?.Handles;

        /* Means some kind of error occured while creating element. Ignore this effort. */
        if (handles is null or { Count: 0 })
        {
            return;
        }

        var hitTestInfo = new HitTestInfo(element, HandleId.MovePoint, handles[handles.Count - 1]);
        var menuItems = handlePath!.GetContextMenuItems(hitTestInfo);

        /* If connect next to the last was not provided, just ignore this effort - this is not an error. */
        var menuItem = menuItems?.FirstOrDefault(m => m.CommandName == "AddPointContinuously");
        if (menuItem is null)
        {
            return;
        }

        // The command name in the parameters is changed before the call, so the handler treats it
        // as part of adding an element.
        menuItem.Parameters["CommandName"] = "AddElement";
        CleanupContextMenuData();

        // The item found above is executed.
        var result = handlePath!.ExecuteContextMenuItemCommand(hitTestInfo, menuItem);
        if (result is not null)
        {
            if (result.HandleIndexToSelect != null)
            {
                _secondarySelectionLayer.SelectedHandleId = result.HandleIndexToSelect.Value;
            }
        }
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.MouseLeftButtonUp" /> routed event reaches an
    /// element in its route that is derived from this class. Implement this method to
    /// add class handling for this event.
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        if (PresentationSource.FromVisual(this) is null)
        {
            return;
        }

        if (ZoomPanController.HandleMouseLeftButtonUp(e))
        {
            return;
        }

        if (IsMouseCaptured && IsDragging)
        {
            // Read before OnDragCompleted, which sets _dragInfo to null.
            var wasDragged = _dragInfo?.IsReallyDragged ?? false;

            if (!wasDragged)
            {
                // A click with no drag may remove a handle, if Ctrl is held.
                PerformHandleMouseUpAction();
            }

            e.Handled = true;
            ReleaseMouseCapture();
            OnDragCompleted();

            // A second click on a selected item with path handles opens handle editing after the
            // drag ends.
            if (!wasDragged)
            {
                if (_showSecondarySelection)
                {
                    ShowSecondaryHandler();
                    _showSecondarySelection = false;
                }
            }
        }
        else if (AdvancedEditManager.Instance.HasExecutor && ReferenceEquals(AdvancedEditManager.Instance.CurrentCanvas, this))
        {
            AdvancedEditManager.Instance.HandleMouseButtonEvent(e.GetPosition(this), e);
            return;
        }

        base.OnMouseLeftButtonUp(e);
    }

    /// <summary>
    /// Updates the drag state while the mouse moves.
    /// </summary>
    private void OnDragDelta()
    {
        if (CanPerformElementDrag())
        {
            PerformDragAction();
            return;
        }

        _selectionRectLayer.SelectionRect = GetSelectionArea();
    }

    /// <summary>
    /// Gets the area spanned by the current drag.
    /// </summary>
    /// <returns>The selection area.</returns>
    private Rect GetSelectionArea()
    {
        // The two corners may be in any order; Rect makes the size positive, and a rectangle with
        // zero size is allowed.
        return new Rect(_dragInfo.OriginDragPoint, _dragInfo.CurrentDragPoint);
    }

    /// <summary>
    /// Performs the drag action based on the dragged handle.
    /// </summary>
    private void PerformDragAction()
    {
        // Many property changes during a drag step cause only one invalidation.
        using (SuspendInvalidation())
        {
            var handleId = _dragInfo.HitTestInfo.HandleId;

            // Resize handles are checked first, before the rotate, move and handle cases.
            if (handleId.IsResizeHandle())
            {
                Resize();
                return;
            }

            if (handleId == HandleId.DragElement)
            {
                // The hit element's flag decides the move; each item is checked again in the move
                // methods.
                if (_dragInfo.HitTestInfo.Element!.IsMovable)
                {
                    PerformMove();
                }
            }
            else if (handleId == HandleId.Rotate)
            {
                Rotate();
            }
            else if (handleId == HandleId.MovePoint)
            {
                PerformHandleMoveAction();
            }
            else if (_dragInfo.HitTestInfo.HandlePath != null)
            {
                PerformHandlePathMoveAction();
            }
        }
    }

    /// <summary>
    /// Gets the drag delta, taking the rotation of the parent containers into account.
    /// </summary>
    /// <returns>The delta in element coordinates.</returns>
    private Point GetDeltaBasedOnRotation()
    {
        // The delta always runs from the origin, not from the last move, and is applied to the
        // bounds saved before the drag. Repeated moves therefore do not add up rounding errors.
        var startPoint = _dragInfo.OriginDragPoint;
        var currentPoint = _dragInfo.CurrentDragPoint;
        UpdatePointsBasedOnRotation(ref startPoint, ref currentPoint);

        var zoom = ZoomPanController.Zoom;
        // Dividing by zoom turns control pixels into screen units. Example: 40 pixels at zoom 2 is
        // 20 units.
        return new Point((currentPoint.X - startPoint.X) / zoom, (currentPoint.Y - startPoint.Y) / zoom);
    }

    /// <summary>
    /// Rotates the points back by the rotation of the parent containers.
    /// </summary>
    /// <param name="startPoint">The start point.</param>
    /// <param name="currentPoint">The current point.</param>
    private void UpdatePointsBasedOnRotation(ref Point startPoint, ref Point currentPoint)
    {
        // The parent of the first selected item is used for all items.
        var parent = SelectedItems[0]?.GetParent();
        if (parent is null)
        {
            return;
        }

        // Computed on the first move only and cached for the rest of this drag.
        if (_dragInfo.Angles is null)
        {
            var bounds = InfoProvider.GetBoundsRelativeToScreen(parent);
            var centerPoint = new Point((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
            var angles = new List<(Point, int)>();
            // Insert(0) turns the list around, so the outermost ancestor comes first.
            parent.EnumerateSelfAndAncestors().DoForAll(e => angles.Insert(0, (centerPoint, e.Angle)));

            for (var i = 0; i < angles.Count; i++)
            {
                var (center, angle) = angles[i];
                for (var j = i; j < angles.Count; j++)
                {
                    var rotated = angles[j].Item1.RotatePoint(angle, center);
                    angles[j] = (rotated, angles[j].Item2);
                }
            }

            _dragInfo.Angles = angles;
        }

        // The points are turned back from the innermost rotation outward, so a drag inside a
        // rotated group follows the element's own axes.
        for (var i = _dragInfo.Angles.Count - 1; i >= 0; i--)
        {
            var (center, angle) = _dragInfo.Angles[i];
            startPoint = startPoint.RotatePoint(-angle, center);
            currentPoint = currentPoint.RotatePoint(-angle, center);
        }
    }

    /// <summary>
    /// Perform the move operation.
    /// </summary>
    private void PerformMove()
    {
        var containerElement = _dragInfo.HitTestInfo.ParentContainer;
        var moveResult = containerElement is null ? null : PreviewMoveElementTo(containerElement);

        if (moveResult?.Handled == true)
        {
            // The container decides the new positions, for example in a layout that does not use
            // absolute positions.
            PerformContainerSpecificMove(containerElement!, moveResult);
        }
        else
        {
            PerformDefaultMove();
        }
    }

    private void PerformContainerSpecificMove(IContainerElement parentContainer, PreviewDragResult previewMoveResult)
    {
        SelectedItems.Where(e => e.IsMovable).DoForAll(e => parentContainer.MoveElementTo(e, previewMoveResult));
    }

    /// <summary>
    /// Moves the selected elements.
    /// </summary>
    private void PerformDefaultMove()
    {
        var snapToGrid = SnapToGrid;
        Point? snapDelta = null;
        var delta = GetDeltaBasedOnRotation();

        for (var i = 0; i < SelectedItems.Count; i++)
        {
            var element = SelectedItems[i];
            if (!element.IsMovable)
            {
                continue;
            }

            // The index matches BoundsBeforeDrag, which follows the selection order saved at drag
            // start.
            var position = _dragInfo.BoundsBeforeDrag[i];
            var newLocation = new Point(position.Left.GetValueOrDefault() + delta.X, position.Top.GetValueOrDefault() + delta.Y);

            if (snapToGrid)
            {
                // The snap offset comes from the first movable item and is applied to all, so they
                // keep their spacing while the first one lands on the grid.
                snapDelta ??= GetSnapToGridDelta(newLocation);
                newLocation.X -= snapDelta.Value.X;
                newLocation.Y -= snapDelta.Value.Y;
            }

            element.Left = newLocation.X.RoundToInt();
            element.Top = newLocation.Y.RoundToInt();
        }
    }

    /// <summary>
    /// Previews the move element to.
    /// </summary>
    private PreviewDragResult? PreviewMoveElementTo(IContainerElement containerElement)
    {
        // The current mouse position is passed, not the delta, because the container works out the
        // drop spot itself.
        var containerPoint = PointToContainer(containerElement, Mouse.GetPosition(Container));
        var args = new PreviewDragArgs(_dragInfo.HitTestInfo.Element!, _dragInfo.HitTestInfo.HandleId, containerPoint);

        return containerElement.PreviewMoveElementTo(args);
    }

    /// <summary>
    /// Gets the distance of the point from the nearest grid point.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>The delta to the grid.</returns>
    internal Point GetSnapToGridDelta(Point point)
    {
        // The offset from the nearest grid point. Example: x 47 on a grid of 20 gives round(2.35)
        // = 2, 2*20 = 40, so the delta is 7.
        var size = GridSize;
        return new Point(
            point.X - ((point.X / size.Width).RoundToInt() * (int)size.Width),
            point.Y - ((point.Y / size.Height).RoundToInt() * (int)size.Height));
    }

    /// <summary>
    /// Moves the dragged custom handle.
    /// </summary>
    private void PerformHandleMoveAction()
    {
        var handle = _dragInfo.HitTestInfo.Handle;
        if (handle is null)
        {
            return;
        }

        // The handler is looked up once per drag and kept for each move and for the commit.
        if (_dragInfo.PathHandler is null)
        {
            _dragInfo.PathHandler = _dragInfo.HitTestInfo.Element!.GetPathHandler();
            if (_dragInfo.PathHandler is null)
            {
                return;
            }
        }

        var delta = GetDeltaForCustomHandleAction();
        _dragInfo.PathHandler.MoveHandle(handle.Value, delta);
    }

    /// <summary>
    /// Moves the dragged handle path.
    /// </summary>
    private void PerformHandlePathMoveAction()
    {
        var handlePath = _dragInfo.HitTestInfo.HandlePath;
        if (handlePath is null)
        {
            return;
        }

        if (_dragInfo.PathHandler is null)
        {
            _dragInfo.PathHandler = _dragInfo.HitTestInfo.Element!.GetPathHandler();
            if (_dragInfo.PathHandler is null)
            {
                return;
            }
        }

        var delta = GetDeltaForCustomHandleAction();
        _dragInfo.PathHandler.MoveHandlePath(handlePath, delta);
    }

    /// <summary>
    /// Gets the drag delta in the coordinates of the dragged element.
    /// </summary>
    /// <returns>The delta.</returns>
    private Point GetDeltaForCustomHandleAction()
    {
        var originPoint = _dragInfo.OriginDragPoint;
        var currentPoint = _dragInfo.CurrentDragPoint;
        // The mouse point is snapped in container coordinates and then changed back, so handles
        // land on grid points at any zoom.
        if (SnapToGrid)
        {
            currentPoint = SnapScreenPointToGrid(currentPoint);
        }

        // Both points are turned into element coordinates, so the delta follows the element's
        // rotation and scale.
        var transform = TransformToDescendant(_dragInfo.HitTestInfo.Element!.ToVisual());
        originPoint = transform.Transform(originPoint);
        currentPoint = transform.Transform(currentPoint);

        return new Point(currentPoint.X - originPoint.X, currentPoint.Y - originPoint.Y);
    }

    /// <summary>
    /// Performs the action when the path handler action is performed on mouse down.
    /// </summary>
    private void PerformHandleMouseDownAction()
    {
        // Pressing on a path segment adds a handle at once, before any drag.
        var pathHandle = _dragInfo.HitTestInfo.HandlePath;
        if (pathHandle is null)
        {
            return;
        }

        // We assume that element has property on add additional handle. If not our implementation is wrong.
        var pathHandler = _dragInfo.HitTestInfo.Element!.GetPathHandler();
        if (pathHandler is null)
        {
            return;
        }

        var pointToAdd = GetClickPointForMouseDownAction();
        var undoRedoData = pathHandler.AddAdditionalHandle(pathHandle, pointToAdd);
        PushUndoRedoDataToStack(undoRedoData);
        // Cleanup runs after the push, so the handler state is read while undo data is built.
        pathHandler.Cleanup();
    }

    /// <summary>
    /// Pushes the undo redo data to stack.
    /// </summary>
    /// <param name="undoRedoData">The undo redo data.</param>
    private void PushUndoRedoDataToStack(UndoRedoDataSet? undoRedoData)
    {
        // Null or empty undo data is never pushed.
        if (undoRedoData is not { UndoData.Count: > 0 })
        {
            return;
        }

        GetExtension<IUndoRedoStackProvider>()?.PushDataToStackAsync(undoRedoData);
    }

    private Point GetClickPointForMouseDownAction()
    {
        var element = _dragInfo.HitTestInfo.Element!;
        var transform = TransformToDescendant(element.ToVisual());
        return transform.Transform(_dragInfo.OriginDragPoint);
    }

    /// <summary>
    /// Performs the action when the path handler action is performed.
    /// </summary>
    private void PerformHandleMouseUpAction()
    {
        if (_dragInfo.IsReallyDragged)
        {
            return;
        }

        // Removing a handle needs exactly Ctrl held, with no other modifier.
        if (Keyboard.Modifiers is not ModifierKeys.Control)
        {
            return;
        }

        var handle = _dragInfo.HitTestInfo.Handle;
        if (handle == null)
        {
            return;
        }

        var pathHandler = _dragInfo.HitTestInfo.Element!.GetPathHandler();
        if (pathHandler is null)
        {
            return;
        }

        var undoRedoData = pathHandler.RemoveAdditionalHandle(handle.Value);

        PushUndoRedoDataToStack(undoRedoData);
        pathHandler.Cleanup();
    }

    /// <summary>
    /// Perform the resize operation.
    /// </summary>
    private void Resize()
    {
        var containerElement = _dragInfo.HitTestInfo.ParentContainer;
        var resizeResult = containerElement is null ? null : PreviewMoveElementResizeHandleTo(containerElement);

        if (resizeResult?.Handled == true)
        {
            PerformContainerSpecificResize(containerElement!, resizeResult);
        }
        else
        {
            PerformDefaultResize();
        }
    }

    /// <summary>
    /// Previews the move element resize handle to.
    /// </summary>
    private PreviewDragResult? PreviewMoveElementResizeHandleTo(IContainerElement containerElement)
    {
        var containerPoint = PointToContainer(containerElement, Mouse.GetPosition(Container));
        var args = new PreviewDragArgs(_dragInfo.HitTestInfo.Element!, _dragInfo.HitTestInfo.HandleId, containerPoint);

        return containerElement.PreviewMoveElementResizeHandleTo(args);
    }

    private void PerformContainerSpecificResize(IContainerElement parentContainer, PreviewDragResult previewMoveResult)
    {
        SelectedItems.Where(e => e.IsResizable).DoForAll(e => parentContainer.MoveElementResizeHandleTo(e, previewMoveResult));
    }

    /// <summary>
    /// Resizes the element.
    /// </summary>
    private void PerformDefaultResize()
    {
        var handleId = _dragInfo.HitTestInfo.HandleId;
        // The delta is rotated into the parent's axes before snapping.
        Point delta = GetDeltaBasedOnRotation();

        // Based on Snap to grid and the drag handle type, calc the drag amount in x and y axis
        if (SnapToGrid)
        {
            // The dragged edge is snapped, not the delta, so the edge lands on a grid line.
            SnapDeltaToGrid(ref delta, handleId);
        }

        switch (handleId)
        {
            case HandleId.TopLeft:
            case HandleId.Top:
            case HandleId.TopRight:
                ResizeVertically(delta, handleId, top: true);
                break;
            case HandleId.BottomRight:
            case HandleId.Bottom:
            case HandleId.BottomLeft:
                ResizeVertically(delta, handleId, top: false);
                break;
            case HandleId.Left:
                ResizeHorizontally(delta, leftEdge: true);
                break;
            case HandleId.Right:
                ResizeHorizontally(delta, leftEdge: false);
                break;
        }
    }

    /// <summary>
    /// Snaps the delta to grid.
    /// </summary>
    /// <param name="delta">The delta.</param>
    /// <param name="handle">The handle.</param>
    private void SnapDeltaToGrid(ref Point delta, HandleId handle)
    {
        // One box around all items as they were before the drag; with a single item this is its
        // own bounds.
        var fullRect = Rect.Empty;
        foreach (BoundsBeforeDrag element in _dragInfo.BoundsBeforeDrag)
        {
            // The box is not rotated, so rotated items snap by their stored box.
            fullRect.Union(new Rect(element.X, element.Y, element.ActualWidth, element.ActualHeight));
        }

        var refPoint = new Point(0, 0);

        switch (handle)
        {
            case HandleId.TopLeft:
                refPoint.X = fullRect.Left;
                refPoint.Y = fullRect.Top;
                break;
            case HandleId.Top:
                refPoint.Y = fullRect.Top;
                break;
            case HandleId.TopRight:
                refPoint.X = fullRect.Right;
                refPoint.Y = fullRect.Top;
                break;
            case HandleId.Right:
                refPoint.X = fullRect.Right;
                break;
            case HandleId.BottomRight:
                refPoint.X = fullRect.Right;
                refPoint.Y = fullRect.Bottom;
                break;
            case HandleId.Bottom:
                refPoint.Y = fullRect.Bottom;
                break;
            case HandleId.BottomLeft:
                refPoint.X = fullRect.Left;
                refPoint.Y = fullRect.Bottom;
                break;
            case HandleId.Left:
                refPoint.X = fullRect.Left;
                break;
        }

        // Example: a right edge at 95 with delta 12 gives 107, which snaps to 100 on a grid of 20,
        // so the delta becomes 5.
        var changedPoint = new Point(refPoint.X + delta.X, refPoint.Y + delta.Y);
        SnapPointToGrid(ref changedPoint);
        delta.X = changedPoint.X - refPoint.X;
        delta.Y = changedPoint.Y - refPoint.Y;
    }

    /// <summary>
    /// Snaps the point to the grid size in the screen canvas.
    /// </summary>
    /// <param name="point">Point to snap.</param>
    private void SnapPointToGrid(ref Point point)
    {
        var size = GridSize;
        // The cast to int cuts off any fraction of the grid size. Example: a width of 20.5 snaps
        // to multiples of 20.
        point.X = (point.X / size.Width).RoundToInt() * (int)size.Width;
        point.Y = (point.Y / size.Height).RoundToInt() * (int)size.Height;
    }

    /// <summary>
    /// Snaps the screen point to grid of the screen canvas and returns the changed point.
    /// </summary>
    /// <param name="point">Point to snap.</param>
    /// <returns>The changed point.</returns>
    public Point SnapScreenPointToGrid(Point point)
    {
        var size = GridSize;

        // The point goes from control space to container space, gets snapped, and is turned back
        // with the same transforms.
        var pointLocal = TransformToDescendant(Container).Transform(point);
        pointLocal.X = (pointLocal.X / size.Width).RoundToInt() * (int)size.Width;
        pointLocal.Y = (pointLocal.Y / size.Height).RoundToInt() * (int)size.Height;

        point = Container.TranslatePoint(pointLocal, this);

        return point;
    }

    /// <summary>
    /// Resizes the vertically.
    /// </summary>
    /// <param name="change">The delta size to change.</param>
    /// <param name="handle">The drag handle.</param>
    /// <param name="top">True, if going to resize from top, otherwise false.</param>
    private void ResizeVertically(Point change, HandleId handle, bool top)
    {
        // This uses the numeric order of HandleId values: BottomLeft to Left are the left handles,
        // and TopRight to BottomRight the right ones.
        var left = handle == HandleId.TopLeft || handle is >= HandleId.BottomLeft and <= HandleId.Left;
        var right = !left && handle is >= HandleId.TopRight and <= HandleId.BottomRight;
        ResizeVertically(change, left, right, top);
    }

    /// <summary>
    /// Resizes the vertically.
    /// </summary>
    /// <param name="change">The change.</param>
    /// <param name="leftResized">if set to <c>true</c> [left resized].</param>
    /// <param name="rightResized">if set to <c>true</c> [right resized].</param>
    /// <param name="top">if set to <c>true</c> [top].</param>
    private void ResizeVertically(Point change, bool leftResized, bool rightResized, bool top)
    {
        for (var i = 0; i < SelectedItems.Count; i++)
        {
            var element = SelectedItems[i];
            if (!element.IsResizable)
            {
                continue;
            }

            var position = _dragInfo.BoundsBeforeDrag[i];
            // The delta is rotated into the element's own axes, so a rotated element resizes along
            // its own sides.
            Point elementRelChange = change.RotatePoint(-position.Angle);
            double deltaX = 0, deltaY = 0, deltaW = 0;

            if (leftResized)
            {
                var (dX, dY, dW) = GetLeftResizeDeltas(element, position, elementRelChange);
                deltaX += dX;
                deltaY += dY;
                deltaW += dW;
            }

            if (rightResized)
            {
                var (dX, dY, dW) = GetRightResizeDeltas(element, position, elementRelChange);
                deltaX += dX;
                deltaY += dY;
                deltaW += dW;
            }

            if (top)
            {
                ResizeTop(element, _dragInfo.BoundsBeforeDrag[i], elementRelChange, deltaX, deltaY, deltaW);
            }
            else
            {
                ResizeBottom(element, _dragInfo.BoundsBeforeDrag[i], elementRelChange, deltaX, deltaY, deltaW);
            }
        }
    }

    private void ResizeTop(IElement element, BoundsBeforeDrag position, Point change, double xDelta, double yDelta, double wDelta)
    {
        // The sin and cos terms move the element by the rotation angle, so the edge opposite the
        // dragged one stays where it is while the size changes about the centre.
        double angle = -position.Angle.ToRadian();
        // The Y value is negated because a top drag up makes the element taller.
        double deltaH = HonorMinMax(element, position, change.X, -change.Y).Y;
        deltaH = -deltaH;

        double actualHeight = position.ActualHeight - deltaH;

        // Position changes only when the parent uses absolute positions; otherwise only the size
        // is set.
        if (_dragInfo.IsAbsolutionPositioningSupported)
        {
            int left = position.Left.GetValueOrDefault();
            int top = position.Top.GetValueOrDefault();

            var newLocation = new Point(
                xDelta + left + deltaH * Math.Sin(angle) - 0.5 * deltaH * Math.Sin(angle),
                yDelta + top + deltaH * Math.Cos(angle) + 0.5 * deltaH * (1 - Math.Cos(angle)));

            element.Left = newLocation.X.RoundToInt();
            element.Top = newLocation.Y.RoundToInt();
        }

        if (!wDelta.IsZero())
        {
            element.Width = CoerceWidth(element, ((double)position.ActualWidth + wDelta).RoundToInt());
        }

        // The height is clamped again after HonorMinMax, because rounding can move it past a
        // limit.
        element.Height = CoerceHeight(element, actualHeight.RoundToInt());
    }

    private void ResizeBottom(IElement element, BoundsBeforeDrag position, Point change, double xDelta, double yDelta, double wDelta)
    {
        double angle = -position.Angle.ToRadian();
        double deltaH = HonorMinMax(element, position, change.X, change.Y).Y;
        deltaH = -deltaH;

        double actualHeight = position.ActualHeight - deltaH;

        if (_dragInfo.IsAbsolutionPositioningSupported)
        {
            // A null Left or Top leaves the result null, and the element keeps no position value.
            double? newLeft = position.Left - deltaH * 0.5 * Math.Sin(angle);
            double? newTop = position.Top + 0.5 * deltaH * (1 - Math.Cos(angle));

            newLeft += xDelta;
            newTop += yDelta;

            element.Left = newLeft.RoundToInt();
            element.Top = newTop.RoundToInt();
        }

        if (!wDelta.IsZero())
        {
            element.Width = CoerceWidth(element, ((double)position.ActualWidth + wDelta).RoundToInt());
        }

        element.Height = CoerceHeight(element, actualHeight.RoundToInt());
    }

    /// <summary>
    /// Resizes the horizontally.
    /// </summary>
    /// <param name="change">The delta size to change.</param>
    /// <param name="leftEdge">True, if resizing from the left edge.</param>
    private void ResizeHorizontally(Point change, bool leftEdge)
    {
        for (var i = 0; i < SelectedItems.Count; i++)
        {
            var element = SelectedItems[i];
            if (!element.IsResizable)
            {
                continue;
            }

            ResizeHorizontally(element, _dragInfo.BoundsBeforeDrag[i], change, leftEdge);
        }
    }

    private void ResizeHorizontally(IElement element, BoundsBeforeDrag position, Point change, bool leftEdge)
    {
        Point elementRelChange = change.RotatePoint(-position.Angle);

        (double deltaX, double deltaY, double deltaW) = leftEdge
            ? GetLeftResizeDeltas(element, position, elementRelChange)
            : GetRightResizeDeltas(element, position, elementRelChange);

        if (_dragInfo.IsAbsolutionPositioningSupported)
        {
            // Casting to double? keeps a null position null.
            element.Left = ((double?)position.Left + deltaX).RoundToInt();
            element.Top = ((double?)position.Top + deltaY).RoundToInt();
        }

        element.Width = CoerceWidth(element, ((double)position.ActualWidth + deltaW).RoundToInt());
    }

    private static (double, double, double) GetLeftResizeDeltas(IElement element, BoundsBeforeDrag position, Point change)
    {
        double angle = position.Angle.ToRadian();
        double deltaW = HonorMinMax(element, position, -change.X, change.Y).X;
        deltaW = -deltaW;

        // The position shift keeps the right edge fixed after rotation. With angle 0 it is
        // (deltaW, 0): the left edge moves and the width changes by -deltaW.
        return (deltaW * Math.Cos(angle) + 0.5 * deltaW * (1 - Math.Cos(angle)), deltaW * Math.Sin(angle) - 0.5 * deltaW * Math.Sin(angle), -deltaW);
    }

    private static (double, double, double) GetRightResizeDeltas(IElement element, BoundsBeforeDrag position, Point change)
    {
        double angle = position.Angle.ToRadian();
        double deltaW = HonorMinMax(element, position, change.X, change.Y).X;
        deltaW = -deltaW;

        // With angle 0 the position stays and only the width changes. For other angles the shift
        // makes up for rotation about the centre.
        return (deltaW * 0.5 * (1 - Math.Cos(angle)), -0.5 * deltaW * Math.Sin(angle), -deltaW);
    }

    /// <summary>
    /// Clamps the change so the size stays within limits. Example: width 50, minimum 40, change -20
    /// becomes -10.
    /// </summary>
    private static Point HonorMinMax(IElement element, in BoundsBeforeDrag position, double deltaX, double deltaY)
    {
        var minW = element.MinWidth.ToValidMin(0);
        var minH = element.MinHeight.ToValidMin(0);

        var maxW = element.MaxWidth.ToValidMax(int.MaxValue);
        var maxH = element.MaxHeight.ToValidMax(int.MaxValue);

        if (position.ActualWidth + deltaX > maxW)
        {
            deltaX = maxW - position.ActualWidth;
        }
        else if (position.ActualWidth + deltaX < minW)
        {
            deltaX = minW - position.ActualWidth;
        }

        if (position.ActualHeight + deltaY > maxH)
        {
            deltaY = maxH - position.ActualHeight;
        }
        else if (position.ActualHeight + deltaY < minH)
        {
            deltaY = minH - position.ActualHeight;
        }

        return new Point(deltaX, deltaY);
    }

    /// <summary>
    /// Rotates this instance.
    /// </summary>
    private void Rotate()
    {
        // The live mouse position is read here, not the CurrentDragPoint of the drag.
        var currentPoint = Mouse.GetPosition(this);

        var element = _dragInfo.HitTestInfo.Element!;

        var visual = element.ToVisual();
        var transformFromScreenToElement = TransformToDescendant(visual);
        currentPoint = transformFromScreenToElement.Transform(currentPoint);

        var center = new Point(element.ActualWidth / 2d, element.ActualHeight / 2d);
        var originPoint = _dragInfo.OriginDragPoint;
        originPoint = transformFromScreenToElement.Transform(originPoint);

        var ov = Point.Subtract(originPoint, center);
        var cv = Point.Subtract(currentPoint, center);

        // The signed angle from where the drag started to the current point, in whole degrees,
        // around the element's centre.
        double angle = Math.Round(Vector.AngleBetween(ov, cv), 0);

        for (var i = 0; i < SelectedItems.Count; i++)
        {
            var item = SelectedItems[i];

            if (!item.IsRotatable)
            {
                continue;
            }

            // Each rotatable item turns by the same amount from its own start angle. Example: 350
            // + 20 wraps to 10.
            item.Angle = (_dragInfo.BoundsBeforeDrag[i].Angle + angle).RoundToInt().To360Angle();
        }
    }

    /// <summary>
    /// Called when is dragging changed.
    /// </summary>
    private void OnIsDraggingChanged()
    {
        UpdateCursor();

        // The rubber band is reset each time dragging starts or ends, so a new drag never shows an
        // old rectangle.
        _selectionRectLayer.SelectionRect = Rect.Empty;
        _selectionRectLayer.Enable = IsDragging;
    }

    /// <summary>
    /// Updates the cursor based on the HitTest
    /// </summary>
    private void UpdateCursor()
    {
        if (!IsDragging)
        {
            UpdateCursorBasedOnHitTest();
        }
    }

    /// <summary>
    /// Updates the cursor based on the HitTest.
    /// </summary>
    private void UpdateCursorBasedOnHitTest()
    {
        var hitTestInfo = GetHitTestInfo();
        var handleId = hitTestInfo.HandleId;

        if (handleId.IsResizeHandle())
        {
            SetCursorBasedOnResizeHandle(handleId, hitTestInfo.Element!);
            return;
        }

        // An active executor always shows the arrow cursor.
        Cursor = AdvancedEditManager.Instance.HasExecutor
            ? Cursors.Arrow
            : handleId switch
            {
                HandleId.Rotate => CursorFactory.RotateCursor,
                HandleId.DragElement when hitTestInfo.Element?.IsMovable is true => Cursors.SizeAll,
                HandleId.MovePoint or HandleId.AddHandleAndMove => Cursors.Pen,
                _ => Cursors.Arrow,
            };
    }

    /// <summary>
    /// Sets the cursor based on resize handle.
    /// </summary>
    /// <param name="handleId">The handle id.</param>
    /// <param name="element">The element.</param>
    private void SetCursorBasedOnResizeHandle(HandleId handleId, IElement element)
    {
        handleId = TransformHandle(handleId, element);
        switch (handleId)
        {
            case HandleId.TopLeft:
            case HandleId.BottomRight:
                Cursor = Cursors.SizeNWSE;
                break;

            case HandleId.Top:
            case HandleId.Bottom:
                Cursor = Cursors.SizeNS;
                break;

            case HandleId.TopRight:
            case HandleId.BottomLeft:
                Cursor = Cursors.SizeNESW;
                break;

            case HandleId.Right:
            case HandleId.Left:
                Cursor = Cursors.SizeWE;
                break;
        }
    }

    /// <summary>
    /// Transforms the handle.
    /// </summary>
    /// <param name="handleId">The handle id.</param>
    /// <param name="element">The element.</param>
    /// <returns>The new handle info.</returns>
    private HandleId TransformHandle(HandleId handleId, IElement element)
    {
        // The handle is moved by the element's rotation in 45-degree steps, so the resize cursor
        // matches the edge as it is shown.
        double angle = InfoProvider.GetRotationAngleRelativeToScreen(element).To360Angle();
        handleId += angle.AngleToOctant();
        // Values past Left wrap back to TopLeft. This depends on the eight handles having
        // consecutive numbers in clockwise order.
        if (handleId > HandleId.Left)
        {
            handleId = HandleId.TopLeft + (int)handleId - (int)HandleId.Left - 1;
        }

        return handleId;
    }
}
