/*
 * Connects an IPagedItemsSource to a WPF ItemsControl by wrapping the source in a VirtualizingList
 * and setting a VirtualizedCollectionViewSource view over it as the control's ItemsSource. Filters
 * come from the columns' FilterControl attached values and sorts from the columns or the view;
 * before each reload they are pushed into the list and back onto the source. Reloads are triggered
 * by the source's RefreshRequest, DataGrid sorting, filter changes, tree sorting and SearchText
 * changes, and a reload that runs ends with the source's RefreshCompleted. Scroll changes tell the
 * list which item range is on screen. UpdatePageSource detaches handlers before attaching them, so
 * swapping sources does not leave duplicate subscriptions.
 */
using Bellero.Shared.Extensions;
using Bellero.ThemesShared.Controls;
using Domain.Core.Common;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SortDescription = Domain.Core.Common.SortDescription;
using VirtualizingStackPanel = System.Windows.Controls.VirtualizingStackPanel;

namespace Bellero.Core.DataVirtualization
{
    /// <summary>
    /// A behavior to effill the container dependency property.
    /// </summary>
    public class PagedItemsSourceBindingBehavior : Behavior<ItemsControl>
    {
        //  Properties

        public static readonly DependencyProperty PagedItemsSourceProperty = DependencyProperty.Register(nameof(PagedItemsSource), typeof(IPagedItemsSource), typeof(PagedItemsSourceBindingBehavior), new FrameworkPropertyMetadata(OnPagedItemsSourceChanged));

        /// <summary>
        /// Each change rebuilds the list and the view through UpdatePageSource, passing the old and
        /// new values.
        /// </summary>
        public IPagedItemsSource PagedItemsSource
        {
            get => GetValue(PagedItemsSourceProperty) as IPagedItemsSource;
            set => SetValue(PagedItemsSourceProperty, value);
        }

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(PagedItemsSourceBindingBehavior), new FrameworkPropertyMetadata(true, OnIsEnabledChanged));

        /// <summary>
        /// Forwarded to the current VirtualizingList and used as the starting value for each new
        /// one.
        /// </summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(PagedItemsSourceBindingBehavior), new FrameworkPropertyMetadata(OnSearchTextChanged));

        /// <summary>
        /// Copied into the filters on every refresh, and each change triggers a refresh.
        /// </summary>
        public string SearchText
        {
            get => GetValue(SearchTextProperty) as string;
            set => SetValue(SearchTextProperty, value);
        }

        protected override void OnAttached()
        {
            // Passing the same source as both old and new unhooks and then rehooks it, so a source
            // set before attaching is wired up now.
            UpdatePageSource(PagedItemsSource, PagedItemsSource);
            // The VisualChild may not be loaded so attach to loaded event if trying to access VisualChild.
            AssociatedObject.Loaded += OnLoaded;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // Passing null as the new source unhooks every handler and clears ItemsSource.
            UpdatePageSource(PagedItemsSource, null);
            AssociatedObject.Loaded -= OnLoaded;
            base.OnDetaching();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachScrollChanged();
        }

        private void AttachScrollChanged()
        {
            // The ScrollViewer is reached through the inner VirtualizingStackPanel; when the panel
            // or its ScrollOwner is not there yet, the method returns without subscribing.
            var visualChild = AssociatedObject?.GetVisualChild<VirtualizingStackPanel>();
            if (visualChild?.ScrollOwner == null)
            {
                return;
            }
            // Unsubscribing first keeps a single subscription, since this runs both from
            // UpdatePageSource and on every Loaded event.
            visualChild.ScrollOwner.ScrollChanged -= OnScrollChanged;
            visualChild.ScrollOwner.ScrollChanged += OnScrollChanged;
        }

        private void DetachScrollChanged()
        {
            var visualChild = AssociatedObject?.GetVisualChild<VirtualizingStackPanel>();
            if (visualChild?.ScrollOwner == null)
            {
                return;
            }
            visualChild.ScrollOwner.ScrollChanged -= OnScrollChanged;
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PagedItemsSourceBindingBehavior)d).Refresh();
        }

        private static void OnPagedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PagedItemsSourceBindingBehavior)d).UpdatePageSource(e.OldValue as IPagedItemsSource, e.NewValue as IPagedItemsSource);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var virtualizingList = ((PagedItemsSourceBindingBehavior)d).GetVirtualizingList();
            if (virtualizingList != null)
            {
                virtualizingList.IsEnabled = (bool)e.NewValue;
            }
        }

        private void UpdatePageSource(IPagedItemsSource oldSource, IPagedItemsSource newSource)
        {
            var associatedObject = AssociatedObject;
            if (associatedObject == null)
            {
                return;
            }

            // The control may match several of these roles or none, and each role's handlers are
            // managed separately below.
            var dataGrid = associatedObject as DataGridEx;
            var filterableControl = associatedObject as IFilterableControl;
            var treeView = associatedObject as TreeGridView;

            // Handlers are removed before the new source is examined, so repeated calls never
            // subscribe twice.
            if (filterableControl != null)
            {
                filterableControl.RequestFilterValues -= OnRequestFilterValues;
                filterableControl.FiltersChanged -= OnFiltersChanged;
            }
            if (treeView != null)
            {
                treeView.ApplySort -= OnApplySort;
            }

            if (oldSource != null)
            {
                oldSource.RefreshRequest -= OnRefreshRequest;
            }
            if (dataGrid != null)
            {
                dataGrid.Sorting -= OnDataGridSorting;
                dataGrid.IsPlaceHolderItemCallback = null;
            }

            DetachScrollChanged();

            if (newSource == null)
            {
                // Without a source the control shows nothing, and every handler stays detached.
                associatedObject.ItemsSource = null;
                return;
            }

            // A new list is created for each source, with its IsEnabled taken from the behavior's
            // current value.
            var virtualizingList = new VirtualizingList(newSource) { IsEnabled = IsEnabled };
            if (dataGrid != null)
            {
                dataGrid.Sorting += OnDataGridSorting;
                // Lets the grid recognise the list's placeholder item by comparing with Equals.
                dataGrid.IsPlaceHolderItemCallback = item => Equals(item, virtualizingList.GetPlaceHolder());
            }
            var view = new VirtualizedCollectionViewSource { Source = virtualizingList };
            // Filters and sorts are set on the list and the source before the view is handed to
            // the control.
            ApplyFiltersAndSortDescriptions(virtualizingList);
            associatedObject.ItemsSource = view.View;

            newSource.RefreshRequest += OnRefreshRequest;
            AttachScrollChanged();
            
            if (filterableControl != null)
            {
                filterableControl.RequestFilterValues += OnRequestFilterValues;
                filterableControl.FiltersChanged += OnFiltersChanged;
            }
            if (treeView != null)
            {
                treeView.ApplySort += OnApplySort;
            }
        }

        private void OnRefreshRequest(object sender, EventArgs e)
        {
            Refresh();
        }

        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's own in-memory sort; the column
            // direction is cycled here and the sorting happens in the reload.
            e.Handled = true;
            // Cycles from unsorted to ascending, from ascending to descending, and from descending
            // back to unsorted.
            e.Column.SortDirection = e.Column.SortDirection switch
            {
                null => ListSortDirection.Ascending,
                ListSortDirection.Ascending => ListSortDirection.Descending,
                ListSortDirection.Descending => null,
                _ => null
            };
            if (AssociatedObject is DataGridEx dataGrid)
            {
                dataGrid.ClearSelection();
            }
            Refresh(RefreshReason.Sort);
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged is a routed event that also bubbles up from nested scroll viewers, so
            // only changes raised by the subscribed viewer itself are used.
            if (!Equals(sender, e.OriginalSource))
            {
                return;
            }
            var virtualizingList = GetVirtualizingList();
            if (virtualizingList == null)
            {
                return;
            }
            // Offsets are taken as item positions, with one extra item on each side:
            // VerticalOffset 10.4 and ViewportHeight 20.2 give first index 9 and count 22, and
            // offset 0.5 gives Max(0, -1) = 0.
            virtualizingList.FirstVisibleItemIndex = Math.Max(0, (int)Math.Floor(e.VerticalOffset) - 1);
            virtualizingList.CountOfVisibleItems = (int)Math.Ceiling(e.ViewportHeight) + 1;
        }
        private VirtualizingList GetVirtualizingList()
        {
            // Returns null when ItemsSource is not a collection view over a VirtualizingList, for
            // example after the source has been cleared.
            return (AssociatedObject.ItemsSource as ICollectionView)?.SourceCollection as VirtualizingList;
        }
        private void OnRequestFilterValues(object sender, RequestFilterValuesEventArgs e)
        {
            var pagedItemsSource = PagedItemsSource;
            if (pagedItemsSource == null)
            {
                return;
            }
            var virtualizingList = GetVirtualizingList();
            if (virtualizingList == null)
            {
                return;
            }
            var filters = new PageFilters(virtualizingList.Filters);
            filters.RemoveFirst(f => f.PropertyName == e.FieldName);
            // The task is handed to the control to await; the source receives the list's current
            // filters, and PagedItemsSourceBase removes the requested field's filter before
            // querying.
            e.FilterValues = pagedItemsSource.GetPropertyValuesAsync(virtualizingList.Filters, e.FieldName);
        }

        private void OnFiltersChanged(object sender, FiltersChangedEventArgs e)
        {
            // Passes the Filter reason so that the source raises SortOrFilterCompleted once the
            // reload finishes.
            Refresh(RefreshReason.Filter);
            e.Handled = true;
        }

        private void OnApplySort(object sender, ApplySortEventArgs e)
        {
            // Tree sorts use the Default reason, so for a PagedItemsSourceBase they do not raise
            // SortOrFilterCompleted, unlike DataGrid sorting.
            Refresh();
            e.Handled = true;
        }

        /// <summary>
        /// Callers fire and forget this async void method. It returns without doing anything when
        /// detached, without a source, or when ItemsSource is not a VirtualizingList view.
        /// </summary>
        private async void Refresh(RefreshReason reason = RefreshReason.Default)
        {
            var associatedObject = AssociatedObject;
            if (associatedObject == null || PagedItemsSource == null)
            {
                return;
            }
            var currentCollection = GetVirtualizingList();
            if (currentCollection == null)
            {
                return;
            }
            // InvokeAsync with an async lambda yields an operation wrapping a Task; the double
            // await waits for both the dispatch and the lambda, so the method ends only after
            // RefreshCompleted.
            await await associatedObject.Dispatcher.InvokeAsync(async () =>
            {
                // The current filters and sorts are applied first so the reload queries with them,
                // and RefreshCompleted is called only after the reload has finished.
                ApplyFiltersAndSortDescriptions(currentCollection);
                await currentCollection.RefreshAsync();
                PagedItemsSource.RefreshCompleted(reason);
            }, DispatcherPriority.Loaded);
        }

        private void ApplyFiltersAndSortDescriptions(VirtualizingList virtualizingList)
        {
            // A new filter set is built on each call from the column filters plus the behavior's
            // SearchText; for a PagedItemsSourceBase, a non-empty value here takes precedence over
            // the source's own SearchText.
            var filters = new PageFilters(GetFilters()) { SearchText = SearchText };

            virtualizingList.Filters = filters;
            virtualizingList.SortDescriptions = GetSortDescriptions();
            var pageSource = PagedItemsSource;
            if (pageSource == null)
            {
                return;
            }
            // Mirrors the state onto the source so that its GetPageRequest matches what the
            // control shows.
            pageSource.PageFilters = virtualizingList.Filters;
            pageSource.SortDescriptions = virtualizingList.SortDescriptions;
        }

        private IEnumerable<PageFilterItem> GetFilters()
        {
            // TreeGridView is tested before DataGrid, and other controls contribute no column
            // filters.
            return AssociatedObject is TreeGridView treeGridView
                ? GetFiltersFromColumns(treeGridView.Columns)
                : AssociatedObject is DataGrid dataGrid
                    ? GetFiltersFromColumns(dataGrid.Columns)
                    : Array.Empty<PageFilterItem>();
        }

        private static IEnumerable<PageFilterItem> GetFiltersFromColumns(IEnumerable<DependencyObject> columns)
        {
            return columns.Select(c =>
            {
                var filters = FilterControl.GetFilterItems(c);
                // Columns whose filter items are null or empty yield no PageFilterItem and are
                // dropped by the Where.
                if (!(filters?.Count > 0))
                {
                    return null;
                }
                return new PageFilterItem(FilterControl.GetFieldName(c), filters);
            }).Where(f => f != null);
        }

        private IList<SortDescription> GetSortDescriptions()
        {
            // Controls that are neither a TreeGridView nor a DataGrid fall back to the view's own
            // SortDescriptions.
            return AssociatedObject is TreeGridView treeGridView
                ? GetSortDescriptionsFromTreeView(treeGridView)
                : AssociatedObject is DataGrid dataGrid
                    ? GetSortDescriptionsFromColumns(dataGrid.Columns)
                    : GetSortDescriptionsFromView();
        }

        private static IList<SortDescription> GetSortDescriptionsFromTreeView(TreeGridView treeGridView)
        {
            // Only columns with EffectiveSort set and a direction contribute, in column order.
            return treeGridView.Columns
                .OfType<TreeGridViewColumn>()
                .Where(column => column.EffectiveSort && column.SortDirection != null)
                .Select(column => new SortDescription(FormatPropertyName(column.FieldName), (SortDirection)column.SortDirection.Value))
                .ToList();
        }

        private static IList<SortDescription> GetSortDescriptionsFromColumns(IEnumerable<DataGridColumn> columns)
        {
            // Columns without a direction are skipped, and each ListSortDirection value is cast to
            // SortDirection by its numeric value.
            return columns
                .Where(column => column.SortDirection != null)
                .Select(column => new SortDescription(FormatPropertyName(column.SortMemberPath), (SortDirection)column.SortDirection.Value))
                .ToList();
        }

        /// <summary>
        /// Turns an indexer path into a plain name: "Item[Name]" becomes "Name]" after
        /// Substring(5), then "Name" once the last character is removed; other paths pass through
        /// unchanged.
        /// </summary>
        private static string FormatPropertyName(string sortMemberPath)
        {
            if (!sortMemberPath.StartsWith("Item[", StringComparison.Ordinal))
            {
                return sortMemberPath;
            }
            sortMemberPath = sortMemberPath.Substring(5);
            return sortMemberPath.Remove(sortMemberPath.Length - 1);
        }

        private IList<SortDescription> GetSortDescriptionsFromView()
        {
            // Reads the sorts from the current collection view; when there are none, an empty
            // array is returned.
            var sd = (AssociatedObject.ItemsSource as ICollectionView)?.SortDescriptions;
            if (sd == null || sd.Count == 0)
            {
                return Array.Empty<SortDescription>();
            }
            return sd.Select(s => new SortDescription(FormatPropertyName(s.PropertyName), (SortDirection)s.Direction)).ToList();
        }
    }
}
