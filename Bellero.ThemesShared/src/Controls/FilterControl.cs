using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// The filter of a grid column. A column is filterable once FieldName is set on it; its
    /// FilterItems are the values a row's field must have to be shown (null: no filter). The control
    /// itself sits in the column header: opening it asks the grid (an <see cref="IFilterableControl"/>)
    /// for the values of the field, and applying or clearing the choice sets FilterItems and tells the
    /// grid. FilterItems set from code (as when all filters are cleared) tell nobody.
    /// </summary>
    public class FilterControl : Control
    {
        public static readonly DependencyProperty FilterItemsProperty = DependencyProperty.RegisterAttached(
            "FilterItems", typeof(ICollection), typeof(FilterControl), new PropertyMetadata(null, OnFilterItemsChanged));

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.RegisterAttached(
            "FieldName", typeof(string), typeof(FilterControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            nameof(Column), typeof(DependencyObject), typeof(FilterControl), new PropertyMetadata(null, OnColumnChanged));

        private static readonly DependencyPropertyKey IsFilterActivePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsFilterActive), typeof(bool), typeof(FilterControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsFilterActiveProperty = IsFilterActivePropertyKey.DependencyProperty;

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(FilterControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly RoutedCommand ApplyFilterCommand = new RoutedCommand(nameof(ApplyFilterCommand), typeof(FilterControl));

        public static readonly RoutedCommand ClearFilterCommand = new RoutedCommand(nameof(ClearFilterCommand), typeof(FilterControl));

        static FilterControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterControl), new FrameworkPropertyMetadata(typeof(FilterControl)));
        }

        public FilterControl()
        {
            CommandBindings.Add(new CommandBinding(ApplyFilterCommand, (s, e) => ApplyFilter()));
            CommandBindings.Add(new CommandBinding(ClearFilterCommand, (s, e) => ClearFilter()));
            // The header follows the filter of its column only while it is shown.
            Loaded += (s, e) =>
            {
                FilterItemsChanged -= OnAnyFilterItemsChanged;
                FilterItemsChanged += OnAnyFilterItemsChanged;
                UpdateIsFilterActive();
            };
            Unloaded += (s, e) => FilterItemsChanged -= OnAnyFilterItemsChanged;
        }

        /// <summary>
        /// The column whose filter this control edits.
        /// </summary>
        public DependencyObject Column
        {
            get => (DependencyObject)GetValue(ColumnProperty);
            set => SetValue(ColumnProperty, value);
        }

        /// <summary>
        /// True while the column has filter items.
        /// </summary>
        public bool IsFilterActive => (bool)GetValue(IsFilterActiveProperty);

        /// <summary>
        /// True while the list of values is shown.
        /// </summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// The values of the field, each with whether it is picked.
        /// </summary>
        public ObservableCollection<FilterValueItem> Values { get; } = new ObservableCollection<FilterValueItem>();

        public static ICollection GetFilterItems(DependencyObject column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            return (ICollection)column.GetValue(FilterItemsProperty);
        }

        public static void SetFilterItems(DependencyObject column, ICollection value)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            column.SetValue(FilterItemsProperty, value);
        }

        public static string GetFieldName(DependencyObject column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            return (string)column.GetValue(FieldNameProperty);
        }

        public static void SetFieldName(DependencyObject column, string value)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            column.SetValue(FieldNameProperty, value);
        }

        private IFilterableControl Owner => (IFilterableControl)this.GetVisualParent(o => o is IFilterableControl);

        private static void OnFilterItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilterItemsChanged?.Invoke(d, EventArgs.Empty);
        }

        /// <summary>
        /// Raised with the column as sender; the header controls of that column follow it.
        /// </summary>
        private static event EventHandler FilterItemsChanged;

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FilterControl)d).UpdateIsFilterActive();
        }

        private void OnAnyFilterItemsChanged(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, Column))
            {
                UpdateIsFilterActive();
            }
        }

        private void UpdateIsFilterActive()
        {
            var column = Column;
            SetValue(IsFilterActivePropertyKey, column != null && GetFilterItems(column)?.Count > 0);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((FilterControl)d).LoadValuesAsync();
            }
        }

        /// <summary>
        /// Lists the values the grid gives for the field, those of the current filter picked.
        /// </summary>
        private async void LoadValuesAsync()
        {
            Values.Clear();
            var column = Column;
            var owner = Owner;
            var fieldName = column == null ? null : GetFieldName(column);
            if (owner == null || string.IsNullOrEmpty(fieldName))
            {
                return;
            }

            var args = new RequestFilterValuesEventArgs(fieldName);
            owner.OnRequestFilterValues(args);
            var values = args.FilterValues == null ? null : await args.FilterValues.ConfigureAwait(true);
            if (values == null)
            {
                return;
            }

            var current = GetFilterItems(column)?.Cast<object>().ToList() ?? new List<object>();
            foreach (var value in values)
            {
                Values.Add(new FilterValueItem(value, current.Contains(value)));
            }
        }

        private void ApplyFilter()
        {
            var picked = Values.Where(v => v.IsSelected).Select(v => v.Value).ToList();
            SetColumnFilter(picked.Count > 0 ? picked : null);
        }

        private void ClearFilter()
        {
            SetColumnFilter(null);
        }

        private void SetColumnFilter(ICollection filterItems)
        {
            IsOpen = false;
            var column = Column;
            if (column == null)
            {
                return;
            }

            SetFilterItems(column, filterItems);
            Owner?.OnFiltersChanged(new FiltersChangedEventArgs());
        }
    }

    /// <summary>
    /// One value of a column filter's list.
    /// </summary>
    public class FilterValueItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;

        public FilterValueItem(object value, bool isSelected)
        {
            Value = value;
            _isSelected = isSelected;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public object Value { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
    }
}
