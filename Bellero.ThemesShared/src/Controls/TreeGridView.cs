using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// A list of rows shown in columns (<see cref="TreeGridViewColumn"/>), whose items carry their
    /// own tree level and expansion. Clicking a column header cycles that column through ascending,
    /// descending and unsorted and raises ApplySort, for whoever supplies the items to sort them;
    /// the columns' filters are handled as in <see cref="DataGridEx"/>.
    /// </summary>
    public class TreeGridView : ListView, IFilterableControl
    {
        private readonly GridView _gridView = new GridView();

        public TreeGridView()
        {
            View = _gridView;
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
        }

        public event EventHandler<ApplySortEventArgs> ApplySort;

        public event EventHandler<RequestFilterValuesEventArgs> RequestFilterValues;

        public event EventHandler<FiltersChangedEventArgs> FiltersChanged;

        public GridViewColumnCollection Columns => _gridView.Columns;

        public void OnRequestFilterValues(RequestFilterValuesEventArgs e)
        {
            RequestFilterValues?.Invoke(this, e);
        }

        public void OnFiltersChanged(FiltersChangedEventArgs e)
        {
            FiltersChanged?.Invoke(this, e);
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is GridViewColumnHeader header) || !(header.Column is TreeGridViewColumn column) || !column.EffectiveSort)
            {
                return;
            }

            column.SortDirection = column.SortDirection switch
            {
                null => ListSortDirection.Ascending,
                ListSortDirection.Ascending => ListSortDirection.Descending,
                _ => null
            };
            ApplySort?.Invoke(this, new ApplySortEventArgs());
        }
    }
}
