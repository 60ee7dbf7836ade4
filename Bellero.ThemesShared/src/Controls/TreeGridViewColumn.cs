using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// A column of a <see cref="TreeGridView"/>: it shows the FieldName of the items and can sort
    /// them by it (a filter goes on it through FilterControl.FieldName).
    /// </summary>
    public class TreeGridViewColumn : GridViewColumn
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(
            nameof(FieldName), typeof(string), typeof(TreeGridViewColumn), new PropertyMetadata(null, OnFieldNameChanged));

        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
            nameof(SortDirection), typeof(ListSortDirection?), typeof(TreeGridViewColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty EffectiveSortProperty = DependencyProperty.Register(
            nameof(EffectiveSort), typeof(bool), typeof(TreeGridViewColumn), new PropertyMetadata(true));

        public string FieldName
        {
            get => (string)GetValue(FieldNameProperty);
            set => SetValue(FieldNameProperty, value);
        }

        /// <summary>
        /// Null while the items are not sorted by this column.
        /// </summary>
        public ListSortDirection? SortDirection
        {
            get => (ListSortDirection?)GetValue(SortDirectionProperty);
            set => SetValue(SortDirectionProperty, value);
        }

        /// <summary>
        /// Whether the column's sort direction takes part in sorting the items; a column that can't
        /// be sorted by clears it.
        /// </summary>
        public bool EffectiveSort
        {
            get => (bool)GetValue(EffectiveSortProperty);
            set => SetValue(EffectiveSortProperty, value);
        }

        /// <summary>
        /// A column given no cell template or binding of its own shows the field.
        /// </summary>
        private static void OnFieldNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (TreeGridViewColumn)d;
            if (column.CellTemplate == null && (column.DisplayMemberBinding == null || column.DisplayMemberBinding is Binding binding && binding.Path?.Path == (string)e.OldValue))
            {
                column.DisplayMemberBinding = e.NewValue is string fieldName ? new Binding(fieldName) : null;
            }
        }
    }
}
