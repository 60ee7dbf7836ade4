using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Domain.Core.Common;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// The data grid of the editor views. Its selection is kept as row index ranges
    /// (SelectedRanges, live both ways: the user's selection fills it and ranges put into it select
    /// the rows), which suits a virtualized paged source. Its columns can carry a
    /// <see cref="FilterControl"/> filter. A hierarchical grid (IsHierarchyEnabled) reports the
    /// rows the user expands or collapses. One cell of all grids is in edit mode at a time and one
    /// is under the mouse: EndEditCell and SetMouseHoverCell reach them from outside the grid.
    /// </summary>
    public class DataGridEx : DataGrid, IFilterableControl
    {
        public static readonly DependencyProperty IsHierarchyEnabledProperty = DependencyProperty.RegisterAttached(
            "IsHierarchyEnabled", typeof(bool), typeof(DataGridEx), new PropertyMetadata(false));

        /// <summary>
        /// Set on the cell under the mouse, for the cell styles.
        /// </summary>
        public static readonly DependencyProperty IsMouseHoverProperty = DependencyProperty.RegisterAttached(
            "IsMouseHover", typeof(bool), typeof(DataGridEx), new PropertyMetadata(false));

        public static readonly DependencyProperty ScrollingDeferModeProperty = DependencyProperty.Register(
            nameof(ScrollingDeferMode), typeof(ScrollingDeferMode), typeof(DataGridEx),
            new PropertyMetadata(ScrollingDeferMode.None, OnScrollingDeferModeChanged));

        public static readonly DependencyProperty StretchLastColumnProperty = DependencyProperty.Register(
            nameof(StretchLastColumn), typeof(bool), typeof(DataGridEx), new PropertyMetadata(false, OnStretchLastColumnChanged));

        /// <summary>
        /// The column header style with the column filter, from the theme of this assembly; a
        /// ColumnHeaderStyle set on the grid replaces it.
        /// </summary>
        public static readonly ComponentResourceKey ColumnHeaderStyleKey = new ComponentResourceKey(typeof(DataGridEx), "ColumnHeaderStyle");

        private static WeakReference<DataGridEx> _editingGrid;
        private static WeakReference<DataGridCell> _mouseHoverCell;

        private bool _isSyncingRanges;
        private bool _isApplyPending;

        static DataGridEx()
        {
            EventManager.RegisterClassHandler(typeof(DataGridCell), MouseEnterEvent, new MouseEventHandler(OnCellMouseEnter));
            EventManager.RegisterClassHandler(typeof(DataGridCell), MouseLeaveEvent, new MouseEventHandler(OnCellMouseLeave));
        }

        public DataGridEx()
        {
            SetResourceReference(ColumnHeaderStyleProperty, ColumnHeaderStyleKey);
            SelectedRanges.CollectionChanged += OnSelectedRangesChanged;
            Columns.CollectionChanged += OnColumnsChanged;
        }

        public event EventHandler SelectionRangeChanged;

        public event EventHandler<DataGridRowExpansionChangedEventArgs> DataGridRowExpansionChanged;

        public event EventHandler<RequestFilterValuesEventArgs> RequestFilterValues;

        public event EventHandler<FiltersChangedEventArgs> FiltersChanged;

        /// <summary>
        /// The selected rows, as index ranges.
        /// </summary>
        public RangeCollection SelectedRanges { get; } = new RangeCollection();

        public ScrollingDeferMode ScrollingDeferMode
        {
            get => (ScrollingDeferMode)GetValue(ScrollingDeferModeProperty);
            set => SetValue(ScrollingDeferModeProperty, value);
        }

        /// <summary>
        /// When set, the last column takes the width the others leave.
        /// </summary>
        public bool StretchLastColumn
        {
            get => (bool)GetValue(StretchLastColumnProperty);
            set => SetValue(StretchLastColumnProperty, value);
        }

        /// <summary>
        /// Tells the placeholder items of a paged source (rows still loading), which are not edited.
        /// </summary>
        public Func<object, bool> IsPlaceHolderItemCallback { get; set; }

        public static bool GetIsHierarchyEnabled(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (bool)element.GetValue(IsHierarchyEnabledProperty);
        }

        public static void SetIsHierarchyEnabled(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(IsHierarchyEnabledProperty, value);
        }

        public static bool GetIsMouseHover(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (bool)element.GetValue(IsMouseHoverProperty);
        }

        /// <summary>
        /// Ends the edit of the cell in edit mode, if any grid has one: commits it, or cancels it
        /// when commit is false.
        /// </summary>
        public static void EndEditCell(bool commit)
        {
            if (_editingGrid == null || !_editingGrid.TryGetTarget(out var grid))
            {
                return;
            }

            _editingGrid = null;
            if (commit)
            {
                grid.CommitEdit(DataGridEditingUnit.Cell, true);
            }
            else
            {
                grid.CancelEdit(DataGridEditingUnit.Cell);
            }
        }

        /// <summary>
        /// Makes the cell the one under the mouse (null: none).
        /// </summary>
        public static void SetMouseHoverCell(DataGridCell cell)
        {
            if (_mouseHoverCell != null && _mouseHoverCell.TryGetTarget(out var previous) && !ReferenceEquals(previous, cell))
            {
                previous.ClearValue(IsMouseHoverProperty);
            }

            _mouseHoverCell = cell == null ? null : new WeakReference<DataGridCell>(cell);
            cell?.SetValue(IsMouseHoverProperty, true);
        }

        /// <summary>
        /// Makes the cell of the row and column current and focuses it, scrolled into view; with
        /// editEnable the cell goes into edit mode.
        /// </summary>
        public void FocusCell(int rowIndex, int columnIndex, bool editEnable)
        {
            if (rowIndex < 0 || rowIndex >= Items.Count || Columns.Count == 0)
            {
                return;
            }

            var item = Items[rowIndex];
            var column = columnIndex >= 0 && columnIndex < Columns.Count ? Columns[columnIndex] : Columns[0];
            ScrollIntoView(item, column);
            CurrentCell = new DataGridCellInfo(item, column);

            var row = ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row != null && column.GetCellContent(row)?.Parent is DataGridCell cell)
            {
                cell.Focus();
            }
            else
            {
                Focus();
            }

            if (editEnable)
            {
                BeginEdit();
            }
        }

        /// <summary>
        /// Unselects every row (or cell), leaving no ranges.
        /// </summary>
        public void ClearSelection()
        {
            if (SelectionUnit == DataGridSelectionUnit.Cell)
            {
                UnselectAllCells();
            }
            else
            {
                UnselectAll();
            }

            if (SelectedRanges.Count > 0)
            {
                _isSyncingRanges = true;
                try
                {
                    SelectedRanges.Clear();
                }
                finally
                {
                    _isSyncingRanges = false;
                }

                SelectionRangeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnRequestFilterValues(RequestFilterValuesEventArgs e)
        {
            RequestFilterValues?.Invoke(this, e);
        }

        public void OnFiltersChanged(FiltersChangedEventArgs e)
        {
            FiltersChanged?.Invoke(this, e);
        }

        internal void OnRowExpansionChanged(object item, bool isExpanded)
        {
            DataGridRowExpansionChanged?.Invoke(this, new DataGridRowExpansionChangedEventArgs(item, isExpanded));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRowEx();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataGridRowEx;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var row = element as DataGridRowEx;
            if (row == null)
            {
                base.PrepareContainerForItemOverride(element, item);
                return;
            }

            row.IsPreparing = true;
            try
            {
                row.IsPlaceHolder = IsPlaceHolderItemCallback?.Invoke(item) == true;
                base.PrepareContainerForItemOverride(element, item);
            }
            finally
            {
                row.IsPreparing = false;
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (e.Row is DataGridRowEx row && row.IsPlaceHolder)
            {
                e.Cancel = true;
                return;
            }

            base.OnBeginningEdit(e);
        }

        protected override void OnPreparingCellForEdit(DataGridPreparingCellForEditEventArgs e)
        {
            _editingGrid = new WeakReference<DataGridEx>(this);
            base.OnPreparingCellForEdit(e);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (!e.Cancel && _editingGrid != null && _editingGrid.TryGetTarget(out var grid) && ReferenceEquals(grid, this))
            {
                _editingGrid = null;
            }
        }

        /// <summary>
        /// The user's selection becomes the ranges.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_isSyncingRanges)
            {
                return;
            }

            _isSyncingRanges = true;
            try
            {
                SelectedRanges.Clear();
                foreach (var index in SelectedItems.Cast<object>().Select(i => Items.IndexOf(i)).Where(i => i >= 0))
                {
                    SelectedRanges.Add(index);
                }
            }
            finally
            {
                _isSyncingRanges = false;
            }

            SelectionRangeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ranges put in from outside select their rows, once per dispatcher turn however many
        /// changes came.
        /// </summary>
        private void OnSelectedRangesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isSyncingRanges || _isApplyPending)
            {
                return;
            }

            _isApplyPending = true;
            Dispatcher.BeginInvoke(new Action(ApplySelectedRanges), DispatcherPriority.DataBind);
        }

        private void ApplySelectedRanges()
        {
            _isApplyPending = false;
            _isSyncingRanges = true;
            try
            {
                var count = Items.Count;
                if (SelectionMode == DataGridSelectionMode.Single || SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    SelectedIndex = SelectedRanges.Count > 0 && SelectedRanges.First().StartIndex < count ? SelectedRanges.First().StartIndex : -1;
                    return;
                }

                UnselectAll();
                foreach (var range in SelectedRanges.ToList())
                {
                    for (var index = range.StartIndex; index <= range.EndIndex && index < count; index++)
                    {
                        SelectedItems.Add(Items[index]);
                    }
                }
            }
            finally
            {
                _isSyncingRanges = false;
            }
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplyStretchLastColumn();
        }

        private void ApplyStretchLastColumn()
        {
            if (StretchLastColumn && Columns.Count > 0)
            {
                Columns[Columns.Count - 1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        private static void OnStretchLastColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridEx)d).ApplyStretchLastColumn();
        }

        private static void OnScrollingDeferModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer.SetIsDeferredScrollingEnabled(d, (ScrollingDeferMode)e.NewValue != ScrollingDeferMode.None);
        }

        private static void OnCellMouseEnter(object sender, MouseEventArgs e)
        {
            var cell = (DataGridCell)sender;
            if (cell.GetVisualParent<DataGridEx>() != null)
            {
                SetMouseHoverCell(cell);
            }
        }

        private static void OnCellMouseLeave(object sender, MouseEventArgs e)
        {
            if (_mouseHoverCell != null && _mouseHoverCell.TryGetTarget(out var cell) && ReferenceEquals(cell, sender))
            {
                SetMouseHoverCell(null);
            }
        }
    }
}
