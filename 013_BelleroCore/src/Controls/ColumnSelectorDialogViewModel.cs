/*
 * Drives the column selector dialog. Two observable lists hold the visible and hidden ColumnInfo
 * entries, and commands move selected entries between them or shift selected visible entries up
 * and down. Each handler re-evaluates every command guard afterwards, since each guard depends on
 * the current selection and list contents. Search text filters a list through its default
 * collection view, and the hidden list's view is also sorted by header. The frozen count is kept
 * at or below the visible count capped at four, OK needs at least two visible columns, and virtual
 * members let subclasses change how entries are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.Shared.Extensions;

namespace Bellero.Core.Controls
{
    public class ColumnSelectorDialogViewModel : DialogViewModelBase
    {
        public bool CanReorderColumn { get; set; }

        public ColumnSelectorDialogViewModel()
        {
            DialogContext = new DialogContext();

            VisibleColumns = new ObservableCollection<ColumnInfo>();
            HiddenColumns = new ObservableCollection<ColumnInfo>();
            OriginalOrderedColumns = new List<ColumnInfo>();
            // Reordering is on by default; when it is off, the move commands stay disabled and the
            // owning control only toggles visibility.
            CanReorderColumn = true;
            // Both start true, matching the unfiltered state that an empty search text also
            // restores.
            VisibleColumnsSearchHasResults = true;
            HiddenColumnsSearchHasResults = true;
            ShowCommand = new DelegateCommand(MoveToShow, CanMoveToShow);
            HideCommand = new DelegateCommand(MoveToHide, CanMoveToHide);
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            SelectionChangedCommand = new DelegateCommand(ExecuteSelectionChanged);

            // sort hidden columns
            AttachSort();
        }

        public DelegateCommand MoveUpCommand { get; }
        public DelegateCommand MoveDownCommand { get; }
        public DelegateCommand ShowCommand { get; }
        public DelegateCommand HideCommand { get; }
        /// <summary>
        /// The hidden list's sort and any search filter sit on the default view of the collection
        /// instance created in the constructor; a newly assigned collection gets a fresh view
        /// without them.
        /// </summary>
        public ObservableCollection<ColumnInfo> VisibleColumns { get; set; }
        public ObservableCollection<ColumnInfo> HiddenColumns { get; set; }
        public List<ColumnInfo> OriginalOrderedColumns { get; set; }

        public int NumberOfFrozenColumns
        {
            get => _numberOfFrozenColumns;
            set => SetProperty(ref _numberOfFrozenColumns, value);
        }

        public bool ShowSearch
        {
            get => _showSearch;
            set => SetProperty(ref _showSearch, value);
        }

        public DelegateCommand SelectionChangedCommand { get; }

        /// <summary>
        /// An empty or null value removes the filter and counts as having results; any other value
        /// filters the visible list and reports whether at least one entry matched.
        /// </summary>
        public string VisibleColumnsSearchText
        {
            get => _visibleColumnsSearchText;
            set
            {
                SetProperty(ref _visibleColumnsSearchText, value);
                if (string.IsNullOrEmpty(value))
                {
                    // reset search
                    ClearSearch(VisibleColumns);
                    VisibleColumnsSearchHasResults = true;
                }
                else
                {
                    VisibleColumnsSearchHasResults = SearchColumns(value, VisibleColumns);
                }
            }
        }

        public string HiddenColumnsSearchText
        {
            get => _hiddenColumnsSearchText;
            set
            {
                SetProperty(ref _hiddenColumnsSearchText, value);
                if (string.IsNullOrEmpty(value))
                {
                    // reset search
                    ClearSearch(HiddenColumns);
                    HiddenColumnsSearchHasResults = true;
                }
                else
                {
                    HiddenColumnsSearchHasResults = SearchColumns(value, HiddenColumns);
                }
            }
        }

        public bool VisibleColumnsSearchHasResults
        {
            get => _visibleColumnsSearchHasResults;
            set => SetProperty(ref _visibleColumnsSearchHasResults, value);
        }

        public bool HiddenColumnsSearchHasResults
        {
            get => _hiddenColumnsSearchHasResults;
            set => SetProperty(ref _hiddenColumnsSearchHasResults, value);
        }

        /// <summary>
        /// Works on the shared default view of the collection, the same view a bound list shows, so
        /// the filter takes effect in the UI. Items that are not ColumnInfo are excluded, and the
        /// result is true when any item passes.
        /// </summary>
        private static bool SearchColumns(string searchText, IEnumerable<ColumnInfo> columnsToSearch)
        {
            var filterVisibleSectors = CollectionViewSource.GetDefaultView(columnsToSearch);
            filterVisibleSectors.Filter = currentItem =>
            {
                if (!(currentItem is ColumnInfo columnInfo))
                    return false;
                return columnInfo.Header.ContainsIgnoreCase(searchText);
            };

            return !filterVisibleSectors.IsEmpty;
        }

        private static void ClearSearch(IEnumerable<ColumnInfo> columns)
        {
            var filterVisibleSectors = CollectionViewSource.GetDefaultView(columns);
            // Uses a pass-all predicate instead of removing the filter, so every item shows again.
            filterVisibleSectors.Filter = _ => true;
        }

        public sealed override DialogContext DialogContext { get; protected set; }

        /// <summary>
        /// Never assigned here, so it stays Visibility.Visible, the enum default, unless a subclass
        /// or binding sets it.
        /// </summary>
        public virtual Visibility FrozenColumnsVisibility { get; set; }

        /// <summary>
        /// Upper bound for the frozen count: the visible count capped at MaxFrozenCount, so 6
        /// visible columns give 4 and 2 give 2.
        /// </summary>
        public int VisibleColumnCount
        {
            get { return VisibleColumns.Count >= MaxFrozenCount ? MaxFrozenCount : VisibleColumns.Count; }
        }

        /// <summary>
        /// Always collapsed here; it is virtual so a subclass can show the performance message.
        /// </summary>
        public virtual Visibility PerformanceMessageVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public string PerformanceMessage
        {
            get
            {
                return LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization",
                    "MAX_SELECTED_RECIPES_LABEL");
            }
        }

        private void ExecuteSelectionChanged(object arg)
        {
            InvalidateCommands();
        }

        private bool CanMoveToShow(object arg)
        {
            return HiddenColumns.Where(c => c.IsSelected).Any();
        }

        /// <summary>
        /// Hiding is refused when every visible entry is selected, which also covers an empty list
        /// because All is true there, so this command never empties the visible list. Otherwise at
        /// least one entry must be selected and none of the selected entries may be ShowAlways;
        /// selecting A together with a ShowAlways B disables the command.
        /// </summary>
        private bool CanMoveToHide(object arg)
        {
            if (VisibleColumns.All(column => column.IsSelected) == true)
            {
                return false;
            }

            if (VisibleColumns.Any(c => c.IsSelected) == true)
            {
                return VisibleColumns.Where(c => c.IsSelected).All(c => !c.ShowAlways);
            }

            return false;
        }

        /// <summary>
        /// Enabled only when the topmost selected entry is not already first. This stops MoveItems
        /// from swapping a selected entry at index 0 with the selected one below it.
        /// </summary>
        private bool CanMoveUp(object arg)
        {
            if (!CanReorderColumn)
            {
                return false;
            }

            var columnInfo = VisibleColumns.FirstOrDefault(c => c.IsSelected);
            if (columnInfo is null)
            {
                return false;
            }

            return VisibleColumns.IndexOf(columnInfo) > 0;
        }

        /// <summary>
        /// Mirror of CanMoveUp: the bottommost selected entry must not already be last.
        /// </summary>
        private bool CanMoveDown(object arg)
        {
            if (!CanReorderColumn)
            {
                return false;
            }

            var columnInfo = VisibleColumns.LastOrDefault(c => c.IsSelected);
            if (columnInfo is null)
            {
                return false;
            }

            return VisibleColumns.IndexOf(columnInfo) < VisibleColumns.Count - 1;
        }

        /// <summary>
        /// Selected entries are appended to the hidden list, whose view then orders them by header.
        /// IsVisible is not changed, because the owning control reads list membership instead.
        /// </summary>
        private void MoveToHide(object arg)
        {
            MoveItem(VisibleColumns, HiddenColumns);
            UpdateVisibleColumnCount();
            InvalidateCommands();
        }

        private void AttachSort()
        {
            ((ListCollectionView)CollectionViewSource.GetDefaultView(HiddenColumns)).CustomSort =
                new ColumnHeaderStringComparerWithSuffixNumbers();
        }

        /// <summary>
        /// The selection is copied to a list first, so the hidden collection can change while the
        /// moved entries stay known. Entries are then removed from HiddenColumns by membership in
        /// that copy.
        /// </summary>
        private void MoveToShow(object arg)
        {
            var toMove = HiddenColumns.Where(item => item.IsSelected).ToList();
            VisibleColumns.AddRange(toMove, 0);
            HiddenColumns.RemoveAll(toMove.Contains);
            UpdateVisibleColumnCount();
            InvalidateCommands();
        }

        private void MoveUp(object arg)
        {
            MoveItems(-1);
            InvalidateCommands();
        }

        private void MoveDown(object arg)
        {
            MoveItems(+1);
            InvalidateCommands();
        }

        /// <summary>
        /// OkCommand is included because its guard depends on the visible count.
        /// </summary>
        private void InvalidateCommands()
        {
            MoveDownCommand.InvalidateCanExecute();
            MoveUpCommand.InvalidateCanExecute();
            ShowCommand.InvalidateCanExecute();
            HideCommand.InvalidateCanExecute();
            OkCommand.InvalidateCanExecute();
        }

        /// <summary>
        /// Selected entries are materialized before the loop because moving them changes the
        /// collection being queried. Moving up walks top to bottom and moving down walks bottom to
        /// top, so a block moves as a whole: selected entries at 2 and 3 moving up end at 1 and 2.
        /// </summary>
        private void MoveItems(int direction)
        {
            var items = VisibleColumns.Where(c => c.IsSelected);
            var enumerable = direction == -1 ? items.ToList() : items.Reverse().ToList();
            foreach (var item in enumerable)
            {
                MoveItem(item, direction);
            }

            // Set, so View refreshes Display Index
            for (var i = 0; i < VisibleColumns.Count; i++)
            {
                VisibleColumns[i].DisplayIndex = i;
            }
        }

        /// <summary>
        /// Ignores null, absent entries and moves past either end. Inserting at idx + direction
        /// after Remove works for steps of one: an entry at 3 moving up is removed and then
        /// inserted at 2.
        /// </summary>
        private void MoveItem(ColumnInfo item, int direction)
        {
            if (item == null)
                return;

            var idx = VisibleColumns.IndexOf(item);
            if (idx == -1)
                return;

            var targetIdx = idx + direction;
            if (targetIdx < 0 || targetIdx >= VisibleColumns.Count)
                return;

            VisibleColumns.Remove(item);
            VisibleColumns.Insert(targetIdx, item);
        }

        /// <summary>
        /// After RemoveAt, the next entry slides into slot i, so i is decremented to check it; with
        /// selected entries at 0 and 1, both are moved and the second is not skipped.
        /// </summary>
        private static void MoveItem(IList<ColumnInfo> source, IList<ColumnInfo> target)
        {
            for (var i = 0; i < source.Count; i++)
            {
                if (source[i].IsSelected)
                {
                    target.Add(source[i]);
                    source.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Announces the new count first, then clamps the frozen count: 3 frozen columns with only
        /// 2 now visible drop to 2.
        /// </summary>
        private void UpdateVisibleColumnCount()
        {
            OnPropertyChanged(nameof(VisibleColumnCount));
            if (NumberOfFrozenColumns > VisibleColumnCount)
            {
                NumberOfFrozenColumns = VisibleColumnCount;
            }
        }

        /// <summary>
        /// Stores the header's ToString text, or null for a null header; it is virtual so
        /// subclasses can build their own entries.
        /// </summary>
        public virtual ColumnInfo CreateColumnInfo(object header, bool isVisible, int displayIndex, object id, bool showAlways = false)
        {
            return new ColumnInfo(header != null ? header.ToString() : null, isVisible, displayIndex, id, showAlways);
        }

        public virtual void InitializeAdditionalColumns()
        {
        }

        /// <summary>
        /// OK stays disabled until more than one column is visible.
        /// </summary>
        protected override bool CanExecuteOkCommand(object obj)
        {
            return VisibleColumns.Count > 1;
        }

        private int _numberOfFrozenColumns;
        /// <summary>
        /// Caps VisibleColumnCount and with it the frozen column count.
        /// </summary>
        private const int MaxFrozenCount = 4;
        private bool _showSearch;
        private string _visibleColumnsSearchText;
        private string _hiddenColumnsSearchText;
        private bool _visibleColumnsSearchHasResults;
        private bool _hiddenColumnsSearchHasResults;
    }

    /// <summary>
    /// One selectable row in the dialog. Id carries the object the entry stands for, which
    /// ColumnSelector sets to the DataGridColumn itself, and only IsSelected raises change
    /// notifications.
    /// </summary>
    public class ColumnInfo : BindableBase
    {
        public ColumnInfo(string header, bool isVisible, int displayIndex, object id, bool showAlways = false)
        {
            Header = header;
            IsVisible = isVisible;
            DisplayIndex = displayIndex;
            Id = id;
            ShowAlways = showAlways;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Fixed at construction; CanMoveToHide refuses any selection that contains such an entry.
        /// </summary>
        public bool ShowAlways { get; }

        public bool IsVisible { get; set; }
        public string Header { get; set; }
        public int DisplayIndex { get; set; }
        public object Id { get; }

        private bool _isSelected;
    }
}
