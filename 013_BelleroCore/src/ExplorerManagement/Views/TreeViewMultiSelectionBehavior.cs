using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core.ExplorerManagement.Views
{
    /// <summary>
    /// Make a TreeView to support multiple selection.
    /// </summary>
    public class TreeViewMultiSelectionBehavior : Behavior<TreeView>
    {
        #region Constructors

        protected override void OnAttached()
        {
            base.OnAttached();

            // The final true argument means this handler runs even after the TreeView or its items
            // have already marked the click handled.
            AssociatedObject.AddHandler(
                UIElement.MouseLeftButtonDownEvent,
                new MouseButtonEventHandler(OnTreeViewItemClicked),
                true
            );
            AssociatedObject.AddHandler(
                UIElement.KeyDownEvent,
                new KeyEventHandler(OnTreeViewItemKeyDown),
                true
            );

            // Every bring-into-view request is swallowed, so clicking or focusing an item never
            // makes the tree scroll on its own.
            AssociatedObject.RequestBringIntoView += AssociatedObject_RequestBringIntoView;
        }

        private void AssociatedObject_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// central key handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnTreeViewItemKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// RemoveHandler matches by target method, so the fresh delegates here remove the ones
        /// added in OnAttached.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.RemoveHandler(
                UIElement.MouseLeftButtonDownEvent,
                new MouseButtonEventHandler(OnTreeViewItemClicked)
            );
            AssociatedObject.RemoveHandler(
                UIElement.KeyDownEvent,
                new KeyEventHandler(OnTreeViewItemKeyDown)
            );
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get a treeview's SelectedItems
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static IList GetSelectedItems(TreeView element)
        {
            // Returns null for a null element; the value stays null until something sets or binds
            // it.
            return (IList)element?.GetValue(SelectedItemsProperty);
        }

        /// <summary>
        /// Set a treeview's SelectedItems
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetSelectedItems(TreeView element, IList value)
        {
            element?.SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Represent a treeview's SelectedItems
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems",
            typeof(IList),
            typeof(TreeViewMultiSelectionBehavior),
            new PropertyMetadata(null)
        );

        /// <summary>
        /// Get the tree view item's IsTreeViewItemSelected
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool GetIsTreeViewItemSelected(TreeViewItem element)
        {
            // The null-conditional yields a null object here, so a null element throws on the
            // unboxing cast instead of returning false.
            return (bool)element?.GetValue(IsTreeViewItemSelectedProperty);
        }

        /// <summary>
        /// Set the tree view item's IsTreeViewItemSelected
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetIsTreeViewItemSelected(TreeViewItem element, bool value)
        {
            element?.SetValue(IsTreeViewItemSelectedProperty, value);
        }

        /// <summary>
        /// Represent the tree view item's IsTreeViewItemSelected
        /// </summary>
        public static readonly DependencyProperty IsTreeViewItemSelectedProperty = DependencyProperty.RegisterAttached(
            "IsTreeViewItemSelected",
            typeof(bool),
            typeof(TreeViewMultiSelectionBehavior),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsTreeViewItemSelectedPropertyChanged))
        );

        #endregion

        #region Private Properties

        /// <summary>
        /// Get the treeview's start item
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static TreeViewItem GetStartItem(TreeView element)
        {
            return (TreeViewItem)element.GetValue(StartItemProperty);
        }

        /// <summary>
        /// Set the treeview's start item
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        private static void SetStartItem(TreeView element, TreeViewItem value)
        {
            element.SetValue(StartItemProperty, value);
        }

        /// <summary>
        /// Represent the treeview's start item
        /// </summary>
        private static readonly DependencyProperty StartItemProperty = DependencyProperty.RegisterAttached(
            "StartItem",
            typeof(TreeViewItem),
            typeof(TreeViewMultiSelectionBehavior),
            new PropertyMetadata(null)
        );

        #endregion

        #region Protected Methods

        /// <summary>
        /// DeSelect tree view item
        /// </summary>
        /// <param name="treeViewItem"></param>
        protected virtual void DeSelectItem(TreeViewItem treeViewItem)
        {
            if (treeViewItem == null) return;

            SetIsTreeViewItemSelected(treeViewItem, false);
        }

        /// <summary>
        /// Select tree view item
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="treeViewItem"></param>
        protected void SelectItem(TreeView treeView, TreeViewItem treeViewItem)
        {
            // A plain click on an item that may not be selected leaves the current selection
            // untouched.
            if (!CanSelect(treeViewItem, false)) return;

            var selectedItems = GetSelectedItems(treeView);
            if (selectedItems != null)
            {
                // Flags are reset first so each deselected item runs the change callback; the list
                // is then cleared of anything left over.
                ICollection<TreeViewItem> allItems = new List<TreeViewItem>();
                GetAllItems(treeView, null, allItems);
                DeSelectAllItems(allItems);
                selectedItems.Clear();
            }
            else
            {
                // this part is important otherwoise selecteditemchanged would not be raised
                var item = treeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                // Toggling the first container on and off runs the change callback once; the
                // callback then writes SelectedItems, which also covers the null case.
                if (item != null && CanSelect(item, false))
                {
                    SetIsTreeViewItemSelected(item, true);
                    SetIsTreeViewItemSelected(item, false);
                }
            }
            SetIsTreeViewItemSelected(treeViewItem, true);
            // A plain click always makes the clicked item the anchor for a later Shift click.
            SetStartItem(treeView, treeViewItem);
        }

        /// <summary>
        /// isMultiSelectMode is true for Ctrl, Shift and Ctrl+A paths and false for a plain click.
        /// </summary>
        protected virtual bool CanSelect(TreeViewItem treeViewItem, bool isMultiSelectMode)
        {
            return true;
        }

        protected virtual void OnMultipleItemSelected()
        {
        }

        #endregion

        #region Private Methods

        private void DeSelectAllItems(ICollection<TreeViewItem> allItems)
        {
            foreach (var item in allItems)
            {
                DeSelectItem(item);
            }
        }

        /// <summary>
        /// Ctrl toggles one item; only selecting is checked with CanSelect, while deselecting is
        /// always allowed.
        /// </summary>
        private void ControlSelectItems(TreeView treeView, TreeViewItem treeViewItem)
        {
            var treeViewItemIsSelected = !GetIsTreeViewItemSelected(treeViewItem);

            if (treeViewItemIsSelected && !CanSelect(treeViewItem, true))
                return;

            SetIsTreeViewItemSelected(treeViewItem, treeViewItemIsSelected);
            if (GetIsTreeViewItemSelected(treeViewItem))
            {
                // A newly selected item becomes the anchor for the next Shift click.
                SetStartItem(treeView, treeViewItem);
                return;
            }

            var selectedItems = GetSelectedItems(treeView);
            // The anchor is dropped once nothing is left selected, so the next Shift click acts
            // like a plain click.
            if (selectedItems == null || selectedItems.Count == 0)
                SetStartItem(treeView, null);
        }

        private void ShiftSelectItems(TreeView treeView, TreeViewItem treeViewItem)
        {
            var start = GetStartItem(treeView);
            // With no anchor, or Shift clicking the anchor itself, the click acts like a plain
            // click.
            if (start == null || start == treeViewItem)
            {
                SelectItem(treeView, treeViewItem);
                return;
            }

            // first de-select all
            ICollection<TreeViewItem> allItems = new List<TreeViewItem>();
            GetAllItems(treeView, null, allItems);
            // Only generated containers are collected, so items inside collapsed or unrealized
            // branches are neither cleared nor selected.
            DeSelectAllItems(allItems);

            // then select everything in between
            SetIsTreeViewItemSelected(start, true);

            var inBetween = false;
            // Order is depth-first document order, so the range covers whatever lies visually
            // between anchor and target; e.g. anchor at 2 and click at 5 selects 2 to 5.
            foreach (var item in allItems)
            {
                if (item == treeViewItem || item == start)
                {
                    // The flag turns on at whichever end is met first and off at the other, so
                    // ranges work both upwards and downwards.
                    inBetween = !inBetween;

                    // Note that treeViewItem would unset "inBetween" and the if condition is cleaner if 
                    // we don't select the end point in the inBetween detection "if" block and do it here
                    if (CanSelect(item, true))
                    {
                        SetIsTreeViewItemSelected(item, true);
                    }
                    continue;
                }
                if (inBetween)
                {
                    if (CanSelect(item, true))
                    {
                        SetIsTreeViewItemSelected(item, true);
                    }
                }
            }
        }

        /// <summary>
        /// Pass the TreeView for the root level, or null with an item to walk its children; output
        /// is in depth-first pre-order.
        /// </summary>
        private void GetAllItems(TreeView treeView, TreeViewItem treeViewItem, ICollection<TreeViewItem> allItems)
        {
            if (treeView != null)
            {
                for (var index = 0; index < treeView.Items.Count; index ++)
                {
                    if (treeView.ItemContainerGenerator.ContainerFromIndex(index) is TreeViewItem item)
                    {
                        allItems.Add(item);
                        GetAllItems(null, item, allItems);
                    }
                }
            }
            else
            {
                // A null treeViewItem gives a null count, the comparison is false, and the loop
                // does not run.
                for (var index = 0; index < treeViewItem?.Items.Count; index ++)
                {
                    if (treeViewItem.ItemContainerGenerator.ContainerFromIndex(index) is TreeViewItem item)
                    {
                        allItems.Add(item);
                        GetAllItems(null, item, allItems);
                    }
                }
            }
        }

        private void OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = TreeViewHelper.TraverseTillTreeViewItem(e.OriginalSource as DependencyObject);
            if (treeViewItem is not null && sender is TreeView treeView)
            {
                // Only exactly Ctrl or exactly Shift counts; Ctrl+Shift and other combinations
                // fall through to a plain select.
                switch (Keyboard.Modifiers)
                {
                    case ModifierKeys.Control:
                        ControlSelectItems(treeView, treeViewItem);
                        OnMultipleItemSelected();
                        break;
                    case ModifierKeys.Shift:
                        ShiftSelectItems(treeView, treeViewItem);
                        OnMultipleItemSelected();
                        break;
                    default:
                        SelectItem(treeView, treeViewItem);
                        break;
                }

                treeViewItem.Focus(); // this is required otherwise focus would stay with breadcrumb even when selection is gone
            }
        }

        /// <summary>
        /// Find the hosting TreeView.
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <returns></returns>
        private static TreeView FindTreeView(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
                return null;
            if (dependencyObject is TreeView treeView)
                return treeView;
            // Walks visual parents only, so an item not in a visual tree finds no TreeView and
            // SelectedItems is left alone.
            return FindTreeView(VisualTreeHelper.GetParent(dependencyObject));
        }

        private static void OnIsTreeViewItemSelectedPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // This callback is called when one single item is selected
            if (d is TreeViewItem treeViewItem)
            {
                var treeView = FindTreeView(treeViewItem);
                if (treeViewItem != null && treeView != null)
                {
                    var selectedItems = GetSelectedItems(treeView);
                    if (selectedItems != null)
                    {
                        if (GetIsTreeViewItemSelected(treeViewItem))
                        {
                            // The list holds each item's Header, not the container, so duplicates
                            // or removals depend on Header equality.
                            selectedItems.Add(treeViewItem.Header);
                        }
                        else
                        {
                            selectedItems.Remove(treeViewItem.Header);
                        }
                    }
                    // Runs even when the list is null, so the null value is written back.
                    SetSelectedItemsAsync(treeView, selectedItems);
                }
            }
        }

        /// <summary>
        /// Why async in setting the value of SelectedItems? It's because if a user is selecting all items using ctrl-A, 
        /// without async SelectedItems would not be able to observe the change. For example, 
        /// why do we need a one-way-to-source Binding of SelectedItems to a view model collection.
        /// Making the value setting onto TreeView element would not be able to trigger the propertychanged of the SelectedItems.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        private static void SetSelectedItemsAsync(TreeView element, IList value)
        {
            // Background priority runs the write after the current input work, once all flag
            // changes from one action are done.
            element.Dispatcher.InvokeAsync(
                () =>
                {
                    element.SetValue(SelectedItemsProperty, value);
                },
                System.Windows.Threading.DispatcherPriority.Background
            );
        }

        #endregion
    }
}
