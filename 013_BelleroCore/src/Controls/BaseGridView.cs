/*
 * Hosts a DataGridEx in BaseView's data area and keeps it in step with a view model taken from
 * DataContext. Grid-facing dependency properties pass their values to the inner grid in change
 * callbacks. The constructor binds busy state, store and screen identity from the DataContext.
 * When the DataContext becomes an IDataGridViewModelBase, the view hands it the grid's
 * SelectedRanges and itself, and binds DataGridSelectionInfo back. From then on, selection flows
 * both ways: SelectionInfo values are applied to the grid, and grid range changes reach the view
 * model through SelectedItemsChanged. Editor-mode row and cell styles come from application
 * resources and are cached in static fields shared by every instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.ThemesShared.Controls;
using Bellero.Core.DataVirtualization;
using Bellero.Core.TabManagement;
using Bellero.UI.Shared.Behaviors;

using Domain.Core.Common;
using System.Linq;
using Bellero.Core.Events;
using Microsoft.Xaml.Behaviors;


namespace Bellero.Core.Controls
{
    public class BaseGridView : BaseView, IBaseGrid, IStoreAssociated, IScreenAssociated
    {
        /// <summary>
        /// Has no change callback; it reaches the grid only through the
        /// PagedItemsSourceBindingBehavior binding made in CreateDataGrid.
        /// </summary>
        public static readonly DependencyProperty PagedItemsSourceProperty = DependencyProperty.Register(nameof(PagedItemsSource), typeof(IPagedItemsSource), typeof(BaseGridView));
        /// <summary>
        /// The registered name matches the CLR property name, so bindings by path use "IsReadOnly".
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(BaseGridView), new PropertyMetadata(false, OnDataGridIsReadOnlyChanged));
        /// <summary>
        /// The inner grid's HeadersVisibility binds to this property by the path
        /// "DataGridHeadersVisibility" in CreateDataGrid, so the registered name and that path must
        /// stay equal.
        /// </summary>
        public static readonly DependencyProperty DataGridHeadersVisibilityProperty = DependencyProperty.Register("DataGridHeadersVisibility", typeof(DataGridHeadersVisibility), typeof(BaseGridView), new PropertyMetadata(DataGridHeadersVisibility.All, OnDataGridHeadersChanged));
        /// <summary>
        /// Bound to the view model's DataGridSelectionInfo in OnDataContextChanged; each new value
        /// is applied to the grid selection by OnSelectionInfoChanged.
        /// </summary>
        public static readonly DependencyProperty DataGridSelectionInfoProperty = DependencyProperty.Register("DataGridSelectionInfo", typeof(SelectionInfo), typeof(BaseGridView), new PropertyMetadata(OnDataGridSelectionInfoChanged));
        /// <summary>
        /// The default Extended matches the mode the grid is created with, so the grid and this
        /// property agree before the callback ever runs.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(DataGridSelectionMode), typeof(BaseGridView), new PropertyMetadata(DataGridSelectionMode.Extended, OnSelectionModeChanged));
        public static readonly DependencyProperty StoreInfoProperty = DependencyProperty.Register(nameof(StoreInfo), typeof(StoreInfo), typeof(BaseGridView));

        /// <summary>
        /// Filled from the DataContext's ScreenUniqueId by the binding set in the constructor.
        /// </summary>
        public Guid ScreenUniqueId
        {
            get { return (Guid)GetValue(ScreenUniqueIdProperty); }
            set { SetValue(ScreenUniqueIdProperty, value); }
        }
        public static readonly DependencyProperty ScreenUniqueIdProperty = DependencyProperty.Register("ScreenUniqueId", typeof(Guid), typeof(BaseGridView));
        /// <summary>
        /// Filled from the DataContext's StoreInfo by the binding set in the constructor.
        /// </summary>
        public StoreInfo StoreInfo
        {
            get { return (StoreInfo)GetValue(StoreInfoProperty); }
            set { SetValue(StoreInfoProperty, value); }
        }

        /// <summary>
        /// The callback fires only on a change, so the grid keeps its own StretchLastColumn value
        /// until this property is first set to true.
        /// </summary>
        public static readonly DependencyProperty StretchLastColumnProperty = DependencyProperty.Register("StretchLastColumn", typeof(bool), typeof(BaseGridView), new PropertyMetadata(false, OnStretchLastColumnChanged));
        public bool StretchLastColumn
        {
            get { return (bool)GetValue(StretchLastColumnProperty); }
            set { SetValue(StretchLastColumnProperty, value); }
        }
        /// <summary>
        /// Uniform margin, in device-independent units, on every side of the inner grid.
        /// </summary>
        private static readonly int DataGridMargin = 3;

        /// <summary>
        /// Style caches shared by all instances, filled lazily on first editor-mode use; only the
        /// getters below assign them.
        /// </summary>
        private static Style _rowDefaultStyle;
        private static Style _cellStyle;
        private static Style _rowHierarchicalStyle;
        /// <summary>
        /// Floor used for both MinWidth and MinHeight in the constructor.
        /// </summary>
        private const int BaseGridMinSize = 100;

        public IPagedItemsSource PagedItemsSource
        {
            get { return (IPagedItemsSource)GetValue(PagedItemsSourceProperty); }
            set { SetValue(PagedItemsSourceProperty, value); }
        }

        public SelectionInfo DataGridSelectionInfo
        {
            get { return (SelectionInfo)GetValue(DataGridSelectionInfoProperty); }
            set { SetValue(DataGridSelectionInfoProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public DataGridHeadersVisibility DataGridHeadersVisibility
        {
            get { return (DataGridHeadersVisibility)GetValue(DataGridHeadersVisibilityProperty); }
            set { SetValue(DataGridHeadersVisibilityProperty, value); }
        }

        public static readonly DependencyProperty IsEditorViewProperty =
            DependencyProperty.Register(
                nameof(IsEditorView),
                typeof(bool),
                typeof(BaseGridView),
                new PropertyMetadata(OnIsEditorViewChanged));

        /// <summary>
        /// Setting this to true applies the editor row and cell styles through
        /// OnIsEditorViewChanged. Setting it to false returns early in SetStyles, so styles already
        /// on the grid stay there.
        /// </summary>
        public bool IsEditorView
        {
            get => (bool)GetValue(IsEditorViewProperty);
            set => SetValue(IsEditorViewProperty, value);
        }

        /// <summary>
        /// Created once in the constructor; the getter never returns a different grid.
        /// </summary>
        public DataGridEx DataGrid { get; }
        public ObservableCollection<DataGridColumn> Columns => DataGrid.Columns;

        #region ColumnVirtualization
        /// <summary>
        /// Not a dependency property: reads and writes go straight to the inner grid, which is
        /// created with column virtualization off.
        /// </summary>
        public bool EnableColumnVirtualization { get { return DataGrid.EnableColumnVirtualization; } set { DataGrid.EnableColumnVirtualization = value; } }
        #endregion

        #region SelectionMode
        public DataGridSelectionMode SelectionMode { get { return (DataGridSelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        #endregion

        /*===========================================================================================*/
        #region Constructors
        public BaseGridView()
        {
            // The grid must exist before the BeginningEdit handler below is attached to it.
            // Assigning it to DataAreaContent places it in BaseView's data area slot.
            DataAreaContent = DataGrid = CreateDataGrid();
            DataContextChanged += OnDataContextChanged;
            // These binding paths are relative to DataContext, so they follow whatever view model
            // is set. A DataContext without those properties leaves the default values in place.
            SetBinding(IsBusyProperty, new System.Windows.Data.Binding("IsBusy"));
            SetBinding(BusyMessageProperty, new System.Windows.Data.Binding("BusyMessage"));
            SetBinding(StoreInfoProperty, new System.Windows.Data.Binding(nameof(StoreInfo)));
            SetBinding(ScreenUniqueIdProperty, new System.Windows.Data.Binding(nameof(ScreenUniqueId)));
            MinWidth = MinHeight = BaseGridMinSize;
            DataGrid.BeginningEdit += OnDataGridBeginningEdit;
        }

        private DataGridEx CreateDataGrid()
        {
            var dataGrid = new DataGridEx
            {
                Uid = "DATAGRID_CONTROL",
                Margin = new Thickness(DataGridMargin),
                EnableRowVirtualization = true,
                EnableColumnVirtualization = false,
                IsReadOnly = false,
                ScrollingDeferMode = ScrollingDeferMode.ScrollBarUpDown,
                GridLinesVisibility = DataGridGridLinesVisibility.None,
                SelectionMode = DataGridSelectionMode.Extended
            };
            // Paging is wired through a behavior rather than ItemsSource; the behavior's
            // PagedItemsSource follows this view's property one-way.
            var pagedItemsSourceBehavior = new PagedItemsSourceBindingBehavior();
            System.Windows.Data.BindingOperations.SetBinding(
                pagedItemsSourceBehavior,
                PagedItemsSourceBindingBehavior.PagedItemsSourceProperty,
                new System.Windows.Data.Binding
                {
                    Source = this,
                    Path = new PropertyPath(nameof(PagedItemsSource)),
                    Mode = System.Windows.Data.BindingMode.OneWay
                });
            // FallbackValue true keeps the behavior enabled when DataContext is null or has no
            // IsPageSourceEnabled property.
            System.Windows.Data.BindingOperations.SetBinding(
                pagedItemsSourceBehavior,
                PagedItemsSourceBindingBehavior.IsEnabledProperty,
                new System.Windows.Data.Binding
                {
                    Source = this,
                    Path = new PropertyPath("DataContext.IsPageSourceEnabled"),
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    FallbackValue = true
                });

            var behaviors = Interaction.GetBehaviors(dataGrid);
            behaviors.Add(new SelectByMouseBehavior());
            behaviors.Add(pagedItemsSourceBehavior);

            // Source = this is needed because the grid inherits the view model as its DataContext,
            // so a path without a source would resolve against the view model.
            dataGrid.SetBinding(System.Windows.Controls.DataGrid.HeadersVisibilityProperty, new System.Windows.Data.Binding("DataGridHeadersVisibility")
            {
                Source = this
            });

            // OnSelectionInfoChanged detaches this handler while it rewrites the ranges.
            dataGrid.SelectionRangeChanged += OnSelectionRangesChanged;
            dataGrid.DataGridRowExpansionChanged += OnDataGridRowExpansionChanged;
            // IsEditorView still holds its default false during construction, so this applies
            // nothing. Styles arrive later through OnIsEditorViewChanged or a hierarchy change.
            SetStyles(dataGrid);
            // The bindings are placed on the grid so that routed commands raised from its rows and
            // cells find their handlers on the way up.
            PropertyItemCommands.GetCommandBindings().DoForAll(c => dataGrid.CommandBindings.Add(c));
            return dataGrid;
        }

        /// <summary>
        /// Records expansion state in the paged source by the item's UniqueId. Nothing is recorded
        /// unless the source is an IHierarchicalPagedItemsSource and the row item is an
        /// IHierarchicalGridViewItem.
        /// </summary>
        private void OnDataGridRowExpansionChanged(object sender, DataGridRowExpansionChangedEventArgs e)
        {
            if (!(PagedItemsSource is IHierarchicalPagedItemsSource pagedItemsSource) ||
                !(e.Item is IHierarchicalGridViewItem item))
            {
                return;
            }

            if (e.IsExpanded)
            {
                pagedItemsSource.MarkItemExpanded(item.UniqueId);
            }
            else
            {
                pagedItemsSource.MarkItemCollapsed(item.UniqueId);
            }
        }

        private void SetStyles(DataGridEx dataGrid)
        {
            if(!IsEditorView)
            {
                return;
            }

            dataGrid.RowStyle = GetEditorRowStyle(dataGrid);
            dataGrid.CellStyle = GetEditorCellStyle();
        }

        /// <summary>
        /// Returns null without caching when Application.Current is null, so a later call tries
        /// again. The hierarchy flag is read from the grid passed in, so it must be set there
        /// first. FindResource throws for a missing key; a resource that is not a Style gives null,
        /// which is not cached and is looked up again on the next call.
        /// </summary>
        private static Style GetEditorRowStyle(DataGridEx dataGrid)
        {
            var app = Application.Current;

            if (app == null)
            {
                return null;
            }

            return DataGridEx.GetIsHierarchyEnabled(dataGrid)
                ? _rowHierarchicalStyle ?? (_rowHierarchicalStyle = app.FindResource("DataGridEditorDefaultHierarchicalRowStyle") as Style)
                : _rowDefaultStyle ?? (_rowDefaultStyle = app.FindResource("DataGridEditorDefaultRowStyle") as Style);
        }

        private static Style GetEditorCellStyle()
        {
            return _cellStyle ?? (_cellStyle = Application.Current?.FindResource("DataGridEditorCellStyle") as Style);
        }

        /// <summary>
        /// In editor view, cancels the edit when the item's IsEditable maps the column's
        /// SortMemberPath to false, so SortMemberPath serves as the property key. Rows whose item
        /// is not a PropertyObjectGridViewItem, and columns without a SortMemberPath, are not
        /// cancelled here.
        /// </summary>
        private void OnDataGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (!IsEditorView)
            {
                return;
            }

            if (!(e.Row.Item is PropertyObjectGridViewItem model))
            {
                return;
            }

            if (!(e.Column.SortMemberPath is string bindingPath))
            {
                return;
            }

            e.Cancel = !model.IsEditable[bindingPath];
        }

        /// <summary>
        /// Hands the view model the grid's own SelectedRanges object and this view, then binds
        /// DataGridSelectionInfo to the view model's property of the same name. Any other
        /// DataContext, null included, returns early and leaves the earlier binding in place.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is IDataGridViewModelBase viewModel))
            {
                return;
            }

            viewModel.SelectedRanges = DataGrid.SelectedRanges;
            viewModel.BaseGrid = this;

            var binding = new System.Windows.Data.Binding("DataGridSelectionInfo") { Source = viewModel };
            SetBinding(DataGridSelectionInfoProperty, binding);
        }

        #endregion Constructors. 
        /*===========================================================================================*/
        #region IBaseGrid Implementation
        public object GetItemByIndex(int index)
        {
            // Works through generated row containers. With row virtualization on, an index whose
            // row is not realized gives null, just as a negative index does.
            if (index >= 0)
            {
                var row = DataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRowEx;
                return (row != null) ? row.Item : null;
            }
            return null;
        }

        /// <summary>
        /// Returns the first column whose SortMemberPath equals propertyName exactly. For example,
        /// with columns Name and Qty, "Qty" gives 1, while "qty" or an empty name gives -1.
        /// </summary>
        public int GetColumnIndex(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return -1;
            }
            foreach (var (colPropertyName, colIndex) in Columns.Select((c, i) => (c.SortMemberPath, i)))
            {
                if (colPropertyName == propertyName)
                {
                    return colIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Commits the row and leaves edit mode only when there is a valid current cell with an
        /// item, its row container is realized and that row is editing; in every other case nothing
        /// happens.
        /// </summary>
        public void EndEdit()
        {
            if ((DataGrid.CurrentCell.IsValid ? DataGrid.CurrentCell.Item : null) == null)
            {
                return;
            }
            if (!(DataGrid.ItemContainerGenerator.ContainerFromItem(DataGrid.CurrentItem) is DataGridRowEx currentRow))
            {
                return;
            }
            if (currentRow.IsEditing)
            {
                DataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
        }

        public void ClearAllFilters()
        {
            foreach (var col in DataGrid.Columns)
            {
                FilterControl.SetFilterItems(col, null);
            }
        }

        #endregion IBaseGrid Implementation. 
        /*===========================================================================================*/
        #region DP Callbacks
        private static void OnDataGridIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView view)
            {
                view.DataGrid.IsReadOnly = (bool)e.NewValue;
            }
        }

        private static void OnDataGridHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView view)
            {
                view.DataGridHeadersVisibility = (DataGridHeadersVisibility)e.NewValue;
            }
        }

        private static void OnDataGridSelectionInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView view)
            {
                view.OnSelectionInfoChanged(e.NewValue as SelectionInfo);
            }
        }

        private void OnSelectionInfoChanged(SelectionInfo selectionInfo)
        {
            if (selectionInfo != null && selectionInfo.SelectedRanges.Any())
            {
                // Detaching first keeps the Clear and CopyFrom steps from notifying the view model
                // for each intermediate state.
                DataGrid.SelectionRangeChanged -= OnSelectionRangesChanged;
                DataGrid.SelectedRanges.Clear();
                DataGrid.SelectedRanges.CopyFrom(selectionInfo.SelectedRanges);
                DataGrid.SelectionRangeChanged += OnSelectionRangesChanged;

                // Focus goes to the end row of the first range, at ColIndex. A null trigger does
                // not equal OnLoad, so focus still moves when ShouldFocus is true.
                if (selectionInfo.ViewNavigationTrigger != ViewNavigationTrigger.OnLoad && selectionInfo.ShouldFocus)
                {
                    DataGrid.FocusCell(selectionInfo.SelectedRanges.First().EndIndex, selectionInfo.ColIndex, selectionInfo.EditEnable);
                }
            }
            else
            {
                DataGrid.SelectedRanges.Clear();
            }

            // Both branches end here, so the view model gets exactly one SelectedItemsChanged call
            // carrying the final ranges.
            if (DataContext is IDataGridViewModelBase viewModel)
            {
                viewModel.SelectedItemsChanged(DataGrid.SelectedRanges);
            }
        }

        /// <summary>
        /// Grid-driven selection changes go straight to the view model; they are ignored when
        /// DataContext is not an IDataGridViewModelBase.
        /// </summary>
        private void OnSelectionRangesChanged(object sender, EventArgs e)
        {
            if (DataContext is IDataGridViewModelBase viewModel)
            {
                viewModel.SelectedItemsChanged(DataGrid.SelectedRanges);
            }
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView view)
            {
                view.DataGrid.SelectionMode = (DataGridSelectionMode)e.NewValue;
            }
        }

        private static void OnStretchLastColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView view)
            {
                view.DataGrid.StretchLastColumn = (bool)e.NewValue;
            }
        }

        #endregion DP Callbacks. 
        /*===========================================================================================*/
        #region Overridden methods

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The hierarchy flag can be set on this view as an attached property. It is copied to
            // the inner grid first because GetEditorRowStyle reads it from there when SetStyles
            // picks the row style.
            if (e.Property == DataGridEx.IsHierarchyEnabledProperty)
            {
                DataGridEx.SetIsHierarchyEnabled(DataGrid, (bool)e.NewValue);
                SetStyles(DataGrid);
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Reapplies editor styles on every change; when the new value is false, SetStyles returns
        /// without touching the grid.
        /// </summary>
        private static void OnIsEditorViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseGridView templatedControl)
            {
                templatedControl.SetStyles(templatedControl.DataGrid);
            }
        }

        #endregion
    }
}
