/*
 * Turns left-button drags inside a TreeView into WPF move operations and leaves the decisions to
 * subclasses through CanDrag, CanDrop and Drop. A press records its point. A move past the system
 * drag distance stores the dragged container and starts DoDragDrop. Drag-over recomputes the drop
 * index and redraws the adorner for each hovered item, and drop recomputes them once more before
 * calling Drop. The handlers share their state through instance fields, and all of them are
 * registered with handledEventsToo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Bellero.ThemesShared.Controls;

namespace Bellero.Core.ExplorerManagement.Views
{
    /// <summary>
    /// Make a TreeView to allow drag/drop to re-order the children
    /// </summary>
    public abstract class TreeViewDragDropBehavior : Behavior<TreeView>
    {
        #region Fields

        /// <summary>
        /// Set by a left press and cleared on release or once a drag attempt is made, so one press
        /// starts at most one DoDragDrop.
        /// </summary>
        private bool _isLeftButtonDown;
        /// <summary>
        /// Set for the span of the OnMouseMove body, which includes the blocking DoDragDrop call,
        /// so a nested move cannot start a second drag.
        /// </summary>
        private bool _isDraging;
        /// <summary>
        /// Stored in TreeView coordinates, which are the same coordinates IsDragged compares
        /// against.
        /// </summary>
        private Point _lastMouseDown;
        private ExplorerTreeDragDropAdorner adorner;
        /// <summary>
        /// The dragged container is the CanDrop source in OnDragOver and OnDrop. It is cleared at
        /// the end of OnDrop, so a drop that did not start in this tree is ignored.
        /// </summary>
        private TreeViewItem draggedItem;

        #endregion

        #region Constructors

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.AllowDrop = true;

            // The true argument (handledEventsToo) makes each handler run even after the TreeView
            // or an item has marked the event handled.
            AssociatedObject.AddHandler(
                UIElement.MouseDownEvent,
                new MouseButtonEventHandler(OnMouseDown),
                true
            );
            AssociatedObject.AddHandler(
               UIElement.MouseUpEvent,
               new MouseButtonEventHandler(OnMouseUp),
               true
            );
            AssociatedObject.AddHandler(
                UIElement.MouseMoveEvent,
                new MouseEventHandler(OnMouseMove),
                true
            );
            AssociatedObject.AddHandler(
                UIElement.DragOverEvent,
                new DragEventHandler(OnDragOver),
                true
            );
            AssociatedObject.AddHandler(
                UIElement.DropEvent,
                new DragEventHandler(OnDrop),
                true
            );
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.AllowDrop = false;

            // RemoveHandler matches delegates by target and method, so these new delegates remove
            // the ones added in OnAttached.
            AssociatedObject.RemoveHandler(
                UIElement.MouseDownEvent,
                new MouseButtonEventHandler(OnMouseDown)
            );
            AssociatedObject.RemoveHandler(
                UIElement.MouseUpEvent,
                new MouseButtonEventHandler(OnMouseUp)
            );
            AssociatedObject.RemoveHandler(
                UIElement.MouseMoveEvent,
                new MouseEventHandler(OnMouseMove)
            );
            AssociatedObject.RemoveHandler(
                UIElement.DragOverEvent,
                new DragEventHandler(OnDragOver)
            );
            AssociatedObject.RemoveHandler(
                UIElement.DropEvent,
                new DragEventHandler(OnDrop)
            );
        }

        #endregion

        #region Private Methods

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeView treeView)
                return;
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            // Only left presses can start a drag.
            _lastMouseDown = e.GetPosition(treeView);
            _isLeftButtonDown = true;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A press followed by a release without enough movement never starts DoDragDrop.
            if (e.ChangedButton == MouseButton.Left)
            {
                _isLeftButtonDown = false;
                _isDraging = false;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraging)
            {
                _isDraging = true;

                if (e.LeftButton == MouseButtonState.Pressed &&
                    _isLeftButtonDown)
                {
                    // OriginalSource is the innermost element that was hit. Walking up from it
                    // finds the item container, and empty tree space starts no drag.
                    var treeViewItem = TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject);
                    if (treeViewItem is null || sender is not TreeView treeView)
                        return;

                    var position = e.GetPosition(treeView);
                    if (IsDragged(position))
                    {
                        draggedItem = treeViewItem;

                        // The first adorner is built on the dragged item, using that item's
                        // DropMode.
                        if (adorner == null)
                        {
                            adorner = new ExplorerTreeDragDropAdorner(draggedItem, GetDragMode(draggedItem));
                        }
                        // DoDragDrop blocks until the drag ends, so any OnDragOver and OnDrop
                        // calls have already happened when it returns. The TreeViewItem itself is
                        // the drag data.
                        if (CanDrag(draggedItem)) { DragDrop.DoDragDrop(treeView, draggedItem, DragDropEffects.Move); }
                        // Cleared even when CanDrag refused, so later moves under the same press
                        // do not retry.
                        _isLeftButtonDown = false;
                        e.Handled = true;
                    }
                }
                _isDraging = false;
            }
            // Called on every move once any drag has returned, so the adorner does not outlive the
            // drag.
            adorner?.Remove();
        }

        private bool IsDragged(Point currentPosition)
        {
            // Either axis reaching its threshold is enough. With both thresholds at 4 and a press
            // at (10,10), a move to (13,12) is not a drag, but a move to (14,10) is.
            return Math.Abs(currentPosition.X - _lastMouseDown.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(currentPosition.Y - _lastMouseDown.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Over empty space, Effects are left untouched and the event is not marked handled.
            if (TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject) is null)
                return;
            if (sender is not TreeView treeView)
                return;

            var position = e.GetPosition(treeView);
            // The distance is measured from the original press point, so hovering near it changes
            // no Effects.
            if (IsDragged(position))
            {
                // The old adorner goes first, so a refused target shows none.
                adorner?.Remove();

                var targetItem = TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject);
                var dropIndex = GetDropTargetTreeViewItemIndex(sender, e, targetItem);
                if (CanDrop(draggedItem, targetItem, dropIndex))
                {
                    e.Effects = DragDropEffects.Move;
                    // A fresh adorner is drawn on the hovered target, using the target's DropMode.
                    adorner = new ExplorerTreeDragDropAdorner(targetItem, GetDragMode(targetItem));
                    adorner.Update();
                }
                else e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private static DropMode GetDragMode(TreeViewItem targetItem)
        {
            if (targetItem?.DataContext is ExplorerItemBase exItem)
            {
                return exItem.DropMode;
            }
            // Containers whose DataContext is not an explorer item fall back to AlwaysAtEnd.
            return DropMode.AlwaysAtEnd;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Effects start as None and become Move only when there is both a target container and
            // a dragged item.
            adorner?.Remove();
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            var targetTreeViewItem = TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject);
            if (targetTreeViewItem is not null && draggedItem is not null)
            {
                e.Effects = DragDropEffects.Move;
                var dropIndex = GetDropTargetTreeViewItemIndex(sender, e, targetTreeViewItem);
                // CanDrop is asked again because the index is recomputed from the final pointer
                // position, which may differ from the last hover.
                if (CanDrop(draggedItem, targetTreeViewItem, dropIndex))
                {
                    Drop(draggedItem, targetTreeViewItem, dropIndex);
                }
            }

            adorner?.Remove();
            // Clearing draggedItem ends the gesture.
            draggedItem = null;
        }

        /// <summary>
        /// Get the index of the item on which the drop action has. Based on this index
        /// the dragged item would be inserted into the treeview. If the dropIndex is -1 then
        /// the dragged item should be added to the end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="targetItem"></param>
        /// <returns></returns>
        private static int GetDropTargetTreeViewItemIndex(object sender, DragEventArgs e, TreeViewItem targetItem)
        {
            // A sender that is not an ItemsControl yields -1.
            if (sender is not ItemsControl container)
                return -1;
            // Hit-tests at the pointer and takes the nearest TreeViewItem ancestor of the hit
            // element. The targetItem is then looked up among that item's children.
            var dropTarget = GetDropTargetTreeViewItem(container, e.GetPosition(container));
            if (dropTarget == null)
                return -1;

            // get the index of the dragged item, when dropping at the same level,
            // dropping above the targetItem would move it to the target's index, dropping below at + 1
            var dropIndex = dropTarget.ItemContainerGenerator.IndexFromContainer(targetItem);
            // For example, a target at index 3 with the pointer in the upper half of dropTarget
            // gives 2, and the lower half keeps 3. Index 0 stays 0 in either half, and -1 is
            // returned unchanged.
            if (dropIndex > 0 && IsPositionAboveDropTargetTreeViewItem(
                dropTarget, e.GetPosition(dropTarget)) )
            {
                //only check positon if item index is not 0, so the first
                //item can't be moved up any more
                dropIndex--;
            }
            return dropIndex;
        }

        private static TreeViewItem GetDropTargetTreeViewItem(ItemsControl container, Point position)
        {
            if (container.InputHitTest(position) is not UIElement element)
                return null;
            // Returns null when the hit result is not a UIElement, including when nothing is hit.
            return element.GetVisualParent<TreeViewItem>();
        }

        private static bool IsPositionAboveDropTargetTreeViewItem(TreeViewItem dropOverItem, Point relativePosition)
        {
            // With an ActualHeight of 24, a Y below 12 counts as above. ActualHeight covers the
            // item's expanded children as well.
            return relativePosition.Y < dropOverItem.ActualHeight / 2;
        }
        #endregion

        #region Protected Methods     

        /// <summary>
        /// Called only from OnDrop, after CanDrop has approved the same source, target and index.
        /// </summary>
        protected abstract void Drop(TreeViewItem sourceNode, TreeViewItem targetNode, int dropIndex = -1);

        /// <summary>
        /// By default any container may be dragged. This is checked once per gesture, just before
        /// DoDragDrop.
        /// </summary>
        protected virtual bool CanDrag(TreeViewItem treeViewItem)
        {
            return true;
        }

        /// <summary>
        /// By default every drop is accepted. This is called on each drag-over past the threshold
        /// and again on drop.
        /// </summary>
        protected virtual bool CanDrop(TreeViewItem sourceItem, TreeViewItem targetItem, int dropIndex = -1)
        {
            return true;
        }

        #endregion
    }
}
