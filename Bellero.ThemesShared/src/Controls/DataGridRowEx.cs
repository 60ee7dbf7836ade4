using System.Windows;
using System.Windows.Controls;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// The row of a <see cref="DataGridEx"/>. In a hierarchical grid the row style binds IsExpanded
    /// to its item; a change the user makes is reported through the grid's
    /// DataGridRowExpansionChanged. A row showing a placeholder item (a page still loading) has
    /// IsPlaceHolder set and is not edited.
    /// </summary>
    public class DataGridRowEx : DataGridRow
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(DataGridRowEx),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

        private static readonly DependencyPropertyKey IsPlaceHolderPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsPlaceHolder), typeof(bool), typeof(DataGridRowEx), new PropertyMetadata(false));

        public static readonly DependencyProperty IsPlaceHolderProperty = IsPlaceHolderPropertyKey.DependencyProperty;

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool IsPlaceHolder
        {
            get => (bool)GetValue(IsPlaceHolderProperty);
            internal set => SetValue(IsPlaceHolderPropertyKey, value);
        }

        /// <summary>
        /// Set while the grid hands the row a new item, so the state the item brings is not taken
        /// for a change by the user.
        /// </summary>
        internal bool IsPreparing { get; set; }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var row = (DataGridRowEx)d;
            if (row.IsPreparing || row.IsPlaceHolder)
            {
                return;
            }

            (ItemsControl.ItemsControlFromItemContainer(row) as DataGridEx)?.OnRowExpansionChanged(row.Item, (bool)e.NewValue);
        }
    }
}
