namespace BelleRo.ScreenDesigner.Core.Editor;

using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

#nullable enable

public sealed partial class ScreenCanvas
{
    private static void OnGlobalKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape && AdvancedEditManager.Instance.HasExecutor)
        {
            AdvancedEditManager.Instance.ClearExecutor();
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        // Any key stops auto-scrolling before it is handled.
        ZoomPanController.StopAutoScrolling();

        if (HandleMoveKeys(e))
        {
            e.Handled = true;
            return;
        }

        // A key that is not a move key commits pending arrow edits first, so a later command
        // starts after them in the undo history.
        PushPendingArrowKeyChangesToUndoStack(delayed: false);
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (e is null)
        {
            throw new ArgumentNullException(nameof(e));
        }

        switch (e.Key)
        {
            case Key.Left:
            case Key.Right:
            case Key.Up:
            case Key.Down:
                // Releasing an arrow key waits before it commits, so quick repeated presses become
                // one undo step.
                PushPendingArrowKeyChangesToUndoStack(delayed: true);
                break;
        }

        base.OnKeyUp(e);
    }

    private void OnGlobalMouseDown(object sender, MouseButtonEventArgs e)
    {
        /* If last changes left in the data was not pushed, it will pushed since mouse is down somewhere in the application. */
        PushPendingArrowKeyChangesToUndoStack(delayed: false);
    }

    /// <summary>
    /// Handles the move keys.
    /// </summary>
    /// <param name="e">The event args.</param>
    private bool HandleMoveKeys(KeyEventArgs e)
    {
        // Nothing is done when every selected item is immovable.
        if (SelectedItems.Count == 0 || SelectedItems.Count == SelectedItems.ImmovableObjectCount)
        {
            return false;
        }

        IContainerElement? parent = SelectedItems[0]?.GetParent();
        // Arrow keys only work on top-level items or items in a parent with absolute positions.
        if (parent is not null and not { IsElementPositioningAbsolute: true })
        {
            return false;
        }

        bool isResizeModifier = IsResizeModifier(out int delta);
        // Shift wins; IsMoveModifier is only asked when no resize modifier is down.
        bool isMoveModifier = !isResizeModifier && IsMoveModifier(out delta);

        if (!isResizeModifier && !isMoveModifier)
        {
            return false;
        }

        switch (e.Key)
        {
            case Key.Left:
            case Key.Right:
            case Key.Up:
            case Key.Down:
                HandleMoveKeysCore(isResizeModifier, delta, e);
                return true;
        }

        return false;
    }

    /// <summary>
    /// Handles the move keys core.
    /// </summary>
    /// <param name="isResize">if set to <c>true</c> [is resize].</param>
    /// <param name="delta">The amount of increment.</param>
    /// <param name="e">The e.</param>
    private void HandleMoveKeysCore(bool isResize, int delta, KeyEventArgs e)
    {
        // The undo data is taken on the first press of a sequence and kept for the later presses.
        _arrowKeyActionInfo = PrepareArrowKeyActionInfo(isResize);

        // A new key direction commits the sequence so far as its own undo step. A new info is
        // made at once, so this press starts the next sequence.
        if (_arrowKeyActionInfo.LastKey != Key.None && _arrowKeyActionInfo.LastKey != e.Key)
        {
            // User started moving using arrow key on one axis, moved to other one or other direction changed.
            PushArrowKeyChangesToUndoStack(delayed: false);
            _arrowKeyActionInfo = PrepareArrowKeyActionInfo(isResize);
        }

        _arrowKeyActionInfo.LastKey = e.Key;

        switch (e.Key)
        {
            case Key.Left:
            case Key.Right:
                {
                    // Left and Up give -1, so the size shrinks or the element moves toward the
                    // origin.
                    int key = e.Key == Key.Left ? -1 : 1;
                    if (isResize)
                    {
                        IncreaseWidth(delta * key);
                    }
                    else
                    {
                        MoveHorizontally(delta * key);
                    }

                    break;
                }

            default:
                {
                    int key = e.Key == Key.Up ? -1 : 1;
                    if (isResize)
                    {
                        IncreaseHeight(delta * key);
                    }
                    else
                    {
                        MoveVertically(delta * key);
                    }

                    break;
                }
        }
    }

    private ArrowKeyActionInfo PrepareArrowKeyActionInfo(bool isResize)
    {
        IContainerElement? parent = SelectedItems.FirstOrDefault()?.GetParent();

        // Created on the first arrow press; IsResize keeps its first value for the whole sequence.
        if (_arrowKeyActionInfo is null)
        {
            _arrowKeyActionInfo = new()
            {
                IsResize = isResize,
            };
        }

        if (_arrowKeyActionInfo.UndoData is null)
        {
            _arrowKeyActionInfo.UndoData = PrepareUndoRedoDataForArrowKey(_arrowKeyActionInfo, parent);
        }

        return _arrowKeyActionInfo;
    }

    private void PushPendingArrowKeyChangesToUndoStack(bool delayed)
    {
        if (_arrowKeyActionInfo is not null)
        {
            PushArrowKeyChangesToUndoStack(delayed);
        }
    }

    private IContainerElement? GetParentOfSelectedItem()
    {
        return SelectedItems.FirstOrDefault()?.GetParent();
    }

    /// <summary>
    /// Pushes the undo redo data to stack.
    /// </summary>
    /// <param name="delayed">if true, changes are not pushed to stack immediately to be able to coalesce them into single undo action.</param>
    private async void PushArrowKeyChangesToUndoStack(bool delayed)
    {
        // Any pending delayed push is cancelled, so only the latest one goes ahead.
        var currentCancellation = _arrowKeyActionInfo!.Cancellation;
        if (currentCancellation is { IsCancellationRequested: false})
        {
            _arrowKeyActionInfo.Cancellation.Cancel();
        }

        IContainerElement? parent = GetParentOfSelectedItem();

        if (delayed)
        {
            var cancellationSource = new CancellationTokenSource();
            _arrowKeyActionInfo.Cancellation = cancellationSource;

            try
            {
                // ContinueWith swallows cancellation, so the IsCancellationRequested check that
                // follows is what ends a superseded wait.
                await Task.Delay(TimeSpan.FromSeconds(1.5), cancellationSource.Token).ContinueWith(_ => { }).ConfigureAwait(continueOnCapturedContext: true);
                if (cancellationSource.IsCancellationRequested)
                {
                    return;
                }
            }
            catch (TaskCanceledException)
            {
                /* Clear the action and return when tasks cancelled. */
                return;
            }
            finally
            {
                cancellationSource.Dispose();
                // Runs on every path, also after cancellation. It sets the Cancellation of the
                // current info to null only while it still belongs to this wait.
                if (ReferenceEquals(_arrowKeyActionInfo?.Cancellation, cancellationSource))
                {
                    SetArrowKeyAction();
                }
            }
        }

        var actionInfo = _arrowKeyActionInfo;
        if (actionInfo is null)
        {
            return;
        }

        // The field is cleared before the async push, so new presses start a new sequence.
        _arrowKeyActionInfo = null;
        await PushArrowKeyDataToStackCoreAsync(actionInfo, parent).ConfigureAwait(continueOnCapturedContext: true);
    }

    private void SetArrowKeyAction()
    {
        if (_arrowKeyActionInfo is not null)
        {
            _arrowKeyActionInfo.Cancellation = null;
        }
    }

    /// <summary>
    /// Commits the current action changes like move, resize by arrow key.
    /// </summary>
    /// <returns>A task that completes when the changes are pushed.</returns>
    public Task CommitArrowKeyChanges()
    {
        // The parent is read before the field is cleared, so the push uses the selection as it is
        // now.
        IContainerElement? parent = SelectedItems.FirstOrDefault()?.GetParent();

        var arrowKeyActionInfo = _arrowKeyActionInfo;
        _arrowKeyActionInfo = null;
        if (arrowKeyActionInfo is null)
        {
            return Task.CompletedTask;
        }

        return PushArrowKeyDataToStackCoreAsync(arrowKeyActionInfo, parent);
    }

    private Task PushArrowKeyDataToStackCoreAsync(ArrowKeyActionInfo arrowKeyActionInfo, IContainerElement? parent)
    {
        var undoRedoData = PrepareUndoRedoDataForArrowKey(arrowKeyActionInfo, parent);

        // The undo state comes from the first press, and the redo state is read now. The action
        // name tells a resize from a move.
        UndoRedoDataSet dataSet = new(arrowKeyActionInfo.IsResize ? EditorAction.ResizeObjects.ToString() : EditorAction.MoveObjects.ToString(),
            GetElementDescriptionFromSelection(), arrowKeyActionInfo.UndoData, undoRedoData);

        /* Changes done using arrow key should remain in selection even after undo/redo done. */
        dataSet.SetElementIdsToSelect(SelectedItems.Select(i => i.Id).ToHashSet());

        var undoRedoStackProvider = GetExtension<IUndoRedoStackProvider>();
        // Nothing is pushed when the positions match or when there is no undo provider.
        return dataSet.IsChanged() && undoRedoStackProvider is not null ? undoRedoStackProvider.PushDataToStackAsync(dataSet) : Task.CompletedTask;
    }

    private static class GlobalMouseHandler
    {
        static GlobalMouseHandler()
        {
            // A class handler on UIElement sees every PreviewMouseDown in the application, even
            // where handlers have marked it handled.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnGlobalMouseDown));
        }

        public static event MouseButtonEventHandler? GlobalMouseDown;

        private static void OnGlobalMouseDown(object sender, MouseButtonEventArgs e)
        {
            GlobalMouseDown?.Invoke(sender, e);
        }
    }

    private sealed class ArrowKeyActionInfo
    {
        /// <summary>
        /// The state of the selection before the first arrow press of this sequence.
        /// </summary>
        public UndoRedoDataCollection? UndoData
        {
            get;
            set;
        }

        public Key LastKey
        {
            get;
            set;
        }

        public CancellationTokenSource? Cancellation
        {
            get;
            set;
        }

        public bool IsResize
        {
            get;
            set;
        }
    }
}
