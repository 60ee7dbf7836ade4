namespace BelleRo.ScreenDesigner.Core.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Policy;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BelleRo.ScreenDesigner.Core.Contracts;
    using BelleRo.ScreenDesigner.Core.Extensions;

    public sealed partial class ScreenCanvas
    {
        /// <summary>
        /// Distance in device-independent pixels that a Ctrl-drag must go on at least one axis
        /// before it counts as a drag. Example: a move of 3,3 is still a click; a move of 4,0
        /// starts the drag.
        /// </summary>
        private const int MinPixelDragForCopy = 4;

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove" /> attached event occurs; this event is raised when mouse is going to move.
        /// </summary>
        /// <param name="e">The MouseEventArgs created when the element is moved.</param>
        protected override void OnMouseMove(MouseEventArgs e)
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

            // Cursor coordinates are read in container space, so they are screen units unaffected
            // by zoom and pan.
            var containerMousePoint = e.GetPosition(Container);

            CursorPositionX = containerMousePoint.X;
            CursorPositionY = containerMousePoint.Y;

            _cursorLayer.Position = e.GetPosition(this);

            // Panning consumes the move, so no drag or hover logic runs while the view is panned.
            if (ZoomPanController.HandleMouseMove(e))
            {
                return;
            }

            base.OnMouseMove(e);

            if (AdvancedEditManager.Instance.HasExecutor && ReferenceEquals(AdvancedEditManager.Instance.CurrentCanvas, this))
            {
                AdvancedEditManager.Instance.MoveMouse(e.GetPosition(this));
                return;
            }

            // While a tool is active, hovering selects the container under the mouse as the drop
            // target.
            if (!string.IsNullOrEmpty(AdvancedEditManager.Instance.ToolName))
            {
                SelectHoveredElement(e.GetPosition(this), e.GetPosition(_selectionLayer));
            }

            if (!IsDragging)
            {
                UpdateCursor();
                return;
            }

            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                OnMouseMoveWithLeftButtonPressed(e);
            }
            else
            {
                // The button was released outside this control's input route. Capture is ended
                // here so the drag is finished through OnLostMouseCapture.
                if (!Equals(e.MouseDevice.Captured, this))
                {
                    return;
                }

                var draggedInfo = _dragInfo;
                ReleaseMouseCapture();

                if (draggedInfo is not null)
                {
                    draggedInfo.OriginDragPoint = new Point(0, 0);
                }
            }
        }

        /// <summary>
        /// Called when mouse move with left button pressed.
        /// </summary>
        /// <param name="e">The e.</param>
        private void OnMouseMoveWithLeftButtonPressed(MouseEventArgs e)
        {
            if (PresentationSource.FromVisual(this) is null)
            {
                // Since large number of shells are using gadgets w/o composition, we needed to protect this path.
                return;
            }

            var currentPoint = e.GetPosition(this);

            // _dragInfo is set on mouse-down before IsDragging, which is the only way to reach
            // this method.
            _dragInfo.CurrentDragPoint = currentPoint;
            var cursorPoint = PointToScreen(currentPoint);

            var isJustStartingToDrag = !_dragInfo.IsReallyDragged;

            if (isJustStartingToDrag)
            {
                // Only exactly Ctrl uses the threshold; with no modifier any movement starts the
                // drag.
                if (Keyboard.Modifiers is ModifierKeys.Control)
                {
                    // For mouse down + mouse up situation, technically it will not be drag.
                    // This is useful when Cntrl+Click is selecting item in an exclusively group,
                    // but user's intention is not to drag - pixel threshold matters in this scenario.
                    if (Math.Abs(_dragInfo.CurrentDragPoint.X - _dragInfo.OriginDragPoint.X) < MinPixelDragForCopy)
                    {
                        if (Math.Abs(_dragInfo.CurrentDragPoint.Y - _dragInfo.OriginDragPoint.Y) < MinPixelDragForCopy)
                        {
                            return;
                        }
                    }
                }

                _dragInfo.IsReallyDragged = true;
                // Containers are told the drag has begun once, on the first real movement, and
                // EndDrag is called in OnDragCompleted.
                SelectedItems.OfType<IContainerElement>().DoForAll(c => c.BeginDrag());
            }
            else
            {
                // Moves that do not change the screen position are skipped, so the same delta is
                // not applied twice.
                if (cursorPoint == _dragInfo.PreviousDragScreenPosition)
                {
                    return;
                }
            }

            e.Handled = true;

            if (isJustStartingToDrag)
            {
                // If OnDragStarted throws, the finally block cancels the drag and releases capture
                // before the exception goes on.
                var shouldCancel = true;
                try
                {
                    OnDragStarted();
                    shouldCancel = false;
                }
                finally
                {
                    if (shouldCancel)
                    {
                        CancelDrag();
                    }
                }
            }

            // Drag can be canceled internally too.
            if (!IsDragging)
            {
                return;
            }

            OnDragDelta();

            // The position is saved only after the delta is applied, so a move skipped above never
            // updates it.
            _dragInfo.PreviousDragScreenPosition = cursorPoint;

            // The selection chrome is hidden while elements move and shown again in
            // OnDragCompleted.
            if (_dragInfo.HitTestInfo.HandleId == HandleId.DragElement)
            {
                _selectionLayer.Enabled = _secondarySelectionLayer.Enabled = _actionControlLayer.Enabled = false;
            }
        }

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            var self = (ScreenCanvas)sender;
            self.ZoomPanController.HandleLostCapture();

            // Capture lost to something else, such as a window switch, still completes the drag,
            // so undo data and the drag state are not left open.
            if (!Equals(Mouse.Captured, self))
            {
                // This is valid situation, when user alt-tabbed while doing mouse-down, this event will be received.
                self.OnDragCompleted();
            }
        }

        /// <summary>
        /// Shows the cursor line if required.
        /// </summary>
        private void ShowCursorLineIfRequired()
        {
            _cursorLayer.Enable = ShowCursorLine;
        }

        /// <summary>
        /// Hides the cursor line.
        /// </summary>
        private void HideCursorLine()
        {
            _cursorLayer.Enable = false;
        }

        /// <summary>
        /// Cancels the drag operation.
        /// </summary>
        private void CancelDrag()
        {
            // Releasing capture raises LostMouseCapture, and that completes the drag.
            if (!IsDragging)
            {
                return;
            }

            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        private static void OnIsDraggingPropertyChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            ((ScreenCanvas)d).OnIsDraggingChanged();
        }

        /// <summary>
        /// Called when a drag operation has started.
        /// </summary>
        private void OnDragStarted()
        {
            if (!CanPerformElementDrag())
            {
                return;
            }

            IElement? cloned;
            try
            {
                // IsCloning stops FinishPendingDrag from completing the drag while clone commands
                // run inside CloneIfRequired.
                _dragInfo.IsCloning = true;
                cloned = CloneIfRequired();
            }
            finally
            {
                // Cloning can complete and clear the drag, so _dragInfo is checked again after the
                // call.
                if (_dragInfo != null)
                {
                    _dragInfo.IsCloning = false;
                }
            }

            if (_dragInfo is null)
            {
                // drag was cancelled by above method.
                return;
            }

            if (cloned is not null)
            {
                // Later moves follow the clone, since it is the element selected after cloning.
                _dragInfo.HitTestInfo.Element = cloned;
            }

            // Store current positions BEFORE any mutation during the drag.
            var elementIds = new HashSet<Guid>();
            // The index order matches SelectedItems; the move, resize and rotate code reads
            // BoundsBeforeDrag[i] for SelectedItems[i], so the selection must not change during a
            // drag.
            _dragInfo.BoundsBeforeDrag = SelectedItems.Select(i =>
            {
                elementIds.Add(i.Id);
                return new BoundsBeforeDrag(i);
            }).ToList();

            // Taken before any change, so this data holds the undo state; the redo state is filled
            // in when the drag completes.
            var undoRedoData = PrepareUndoRedoDataForDrag();

            if (undoRedoData != null)
            {
                _dragInfo.UndoRedoDataSet = UndoRedoDataSet.Create(_dragInfo, GetElementDescriptionFromSelection(), undoRedoData);
                _dragInfo.UndoRedoDataSet.SetElementIdsToSelect(elementIds);
            }

            NotifyDragStateChange(DraggingState.Started);
        }

        public string? GetElementDescriptionFromSelection()
        {
            // A description is given only for a single selection; with several items it is null.
            return SelectedItems.Count == 1 ? SelectedItems[0].GetElementDescription() : null;
        }

        private void NotifyDragStateChange(DraggingState state)
        {
            SelectedItems?.FirstOrDefault()?.GetParent()?.NotifyElementDragStateChange(state);
        }

        private bool CanPerformElementDrag()
        {
            // A drag that starts on empty space, with no selection or with no handle, is a
            // rubber-band selection.
            if (_dragInfo.HitTestInfo.Element is null || SelectedItems.Count <= 0 || _dragInfo.HitTestInfo.HandleId == HandleId.None)
            {
                return false;
            }

            if (_dragInfo.HitTestInfo.HandleId == HandleId.DragElement)
            {
                // Moving is refused when any selected item is immovable, so a group never moves in
                // part.
                return SelectedItems.ImmovableObjectCount == 0;
            }

            return true;
        }

        private UndoRedoDataCollection? PrepareUndoRedoDataForDrag()
        {
            // The parent container may supply its own undo data; when it returns none, default
            // move data is used.
            var result = _dragInfo.HitTestInfo.ParentContainer?.PrepareUndoRedoDataForElementDrag(_dragInfo, SelectedItems);

            if (result is null || result.Count == 0)
            {
                result = UndoRedoDataSet.CreateDefaultUndoRedoDataForDrag(_dragInfo, SelectedItems);
            }

            return result;
        }

        internal void FinishPendingDrag()
        {
            if (!IsDragging)
            {
                return;
            }

            // While cloning is running the drag must stay open, because the clone step still uses
            // _dragInfo.
            if (_dragInfo?.IsCloning == false)
            {
                OnDragCompleted();
            }
        }

        private void OnDragCompleted()
        {
            // IsDragging is cleared first; its change handler resets the cursor and hides the
            // rubber band.
            ClearValue(IsDraggingPropertyKey);

            if (_dragInfo is not null)
            {
                if (_dragInfo.IsReallyDragged)
                {
                    NotifyDragStateChange(DraggingState.Completed);
                    if (CanPerformElementDrag())
                    {
                        UpdateUndoStack();
                    }
                    else
                    {
                        // Dragging with no handle draws a rubber band, so releasing it selects the
                        // items inside.
                        PerformSelectionBasedOnSelectionArea();
                    }
                }
                else if (!IsSecondarySelection)
                {
                    // Here we did optimization - we decided not change selection unless drag occurred.
                    // (Otherwise, we will incorrectly change the selection on mouse-down
                    // through every inner-stage of that element selection, and this would cause undo/redo to mess up.)
                    // On the other hand,
                    // we do not have extension mechanism to get selected our child if the user
                    // double clicks some child interactively - because DoubleClick is actually consumed in hit-test itself.
                    // Here, we do not want to fire unnecessary selection event,
                    // so we are going to discover it and change it outside - immediately after (which means,
                    // after undo/redo history).  Then when drag is finished.
                    PerformGroupChildSelection();
                }

                // FinishDrag runs before EndDrag and before _dragInfo is cleared, because it reads
                // the drag's handle state.
                FinishDrag();
                SelectedItems.OfType<IContainerElement>().DoForAll(c => c.EndDrag());

                _dragInfo = null;
            }

            // Layers hidden during the drag come back in the state that matches the current
            // selection mode.
            _selectionLayer.Enabled = _actionControlLayer.Enabled = !IsSecondarySelection;
            _secondarySelectionLayer.Enabled = IsSecondarySelection;
        }

        /// <summary>
        /// Finishes the drag.
        /// </summary>
        private void FinishDrag()
        {
            if (IsHandlePath())
            {
                var undoRedoData = _dragInfo.PathHandler!.CommitMove();

                // The drag's own undo data is added after the path handler's data, so undo runs
                // both as one step.
                if (undoRedoData?.UndoData.Count > 0)
                {
                    if (_dragInfo.UndoRedoDataSet != null)
                    {
                        // Since this is first one, and other items from the drag operation will be added on top,
                        // by adding these first items to top of stack, we will make it important one.
                        undoRedoData.RedoData.AddRange(_dragInfo.UndoRedoDataSet.RedoData);
                        undoRedoData.UndoData.AddRange(_dragInfo.UndoRedoDataSet.UndoData);
                        // The element ids are the current selection, so undo and redo restore what
                        // was selected.
                        undoRedoData.SetElementIdsToSelect(SelectedItems.Select(x => x.Id).ToList());
                    }

                    PushUndoRedoDataToStack(undoRedoData);
                }
            }

            _dragInfo.Cleanup();
        }

        private bool IsHandlePath()
        {
            // True only for a real drag of a handle or handle path that has a path handler; such
            // drags are pushed by FinishDrag, not by UpdateUndoStack.
            return ((_dragInfo.HitTestInfo.Handle != null) || (_dragInfo.HitTestInfo.HandlePath != null))
                && _dragInfo.PathHandler is not null && _dragInfo.IsReallyDragged;
        }

        private void PerformGroupChildSelection()
        {
            // Pending selection is set on mouse-down when a child of a selected group is clicked;
            // it takes effect only on a click with no drag.
            var element = _dragInfo.PendingSelection;
            if (element is null)
            {
                return;
            }

            _dragInfo.PendingSelection = null;

            SelectedItems.Clear();
            SelectedItems.Add(element);
        }

        private void UpdateUndoStack()
        {
            var undoRedoStackProvider = GetExtension<IUndoRedoStackProvider>();
            if (undoRedoStackProvider is null || _dragInfo.UndoRedoDataSet is null)
            {
                return;
            }

            // Called again after the move, so the data now holds the final positions, which become
            // the redo state.
            var undoRedoData = PrepareUndoRedoDataForDrag();
            if (undoRedoData is null)
            {
                return;
            }

            // Update final state of the action.
            _dragInfo.UndoRedoDataSet.SetRedoData(undoRedoData);

            // Push result to undo/redo stack.
            if (!IsHandlePath() && _dragInfo.UndoRedoDataSet.IsChanged())
            {
                // Not awaited, so completion of the drag never waits on the stack.
                undoRedoStackProvider.PushDataToStackAsync(_dragInfo.UndoRedoDataSet);
            }
        }
    }
}
