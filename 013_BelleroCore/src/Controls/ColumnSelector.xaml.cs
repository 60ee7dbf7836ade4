/*
 * Lets the user choose which DataGrid columns are shown, and in what order, through a modal
 * dialog. A click finds the grid and fills a ColumnSelectorDialogViewModel with one ColumnInfo per
 * column, split into visible and hidden lists. It then shows the dialog and, on OK, writes
 * visibility, order and frozen count back to the grid. The attached ShowAlways flag marks columns
 * that the view model will not let the user hide. Dependency properties let XAML supply the grid,
 * a preconfigured view model and whether search is shown; the first two are optional.
 */
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.ThemesShared.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;

namespace Bellero.Core.Controls
{
    public partial class ColumnSelector
    {
        /// <summary>
        /// Optional; when null, the click handler falls back to the DataGrid of the nearest
        /// BaseGridView ancestor.
        /// </summary>
        public static readonly DependencyProperty TargetDataGridProperty =
            DependencyProperty.Register("TargetDataGrid", typeof(DataGrid), typeof(ColumnSelector),
                new PropertyMetadata(null));
        /// <summary>
        /// Optional; when set, this instance is reused on every click and its lists are cleared
        /// first, so a subclass that overrides CreateColumnInfo or InitializeAdditionalColumns can
        /// be plugged in.
        /// </summary>
        public static readonly DependencyProperty SelectorViewModelProperty =
            DependencyProperty.Register("SelectorViewModel", typeof(ColumnSelectorDialogViewModel), typeof(ColumnSelector),
                new PropertyMetadata(default(ColumnSelectorDialogViewModel)));

        public static readonly DependencyProperty ShowSearchProperty =
            DependencyProperty.Register(nameof(ShowSearch), typeof(bool), typeof(ColumnSelector), new PropertyMetadata(false));

        /// <summary>
        /// Attached to a DataGridColumn; the click handler reads it into ColumnInfo.ShowAlways,
        /// which blocks the hide command for that column.
        /// </summary>
        public static readonly DependencyProperty ShowAlwaysProperty =
            DependencyProperty.RegisterAttached("ShowAlways", typeof(bool), typeof(ColumnSelector), new PropertyMetadata(false));

        public static bool GetShowAlways(DataGridColumn templateColumn)
        {
            if (templateColumn is null) throw new ArgumentNullException(nameof(templateColumn));
            return (bool)templateColumn.GetValue(ShowAlwaysProperty);
        }

        public static void SetShowAlways(DataGridColumn templateColumn, bool value)
        {
            if (templateColumn is null) throw new ArgumentNullException(nameof(templateColumn));
            templateColumn.SetValue(ShowAlwaysProperty, value);
        }

        public ColumnSelector()
        {
            InitializeComponent();
        }

        public ColumnSelectorDialogViewModel SelectorViewModel
        {
            get => (ColumnSelectorDialogViewModel)GetValue(SelectorViewModelProperty);
            set => SetValue(SelectorViewModelProperty, value);
        }

        public DataGrid TargetDataGrid
        {
            get => (DataGrid)GetValue(TargetDataGridProperty);
            set => SetValue(TargetDataGridProperty, value);
        }

        public bool ShowSearch
        {
            get => (bool)GetValue(ShowSearchProperty);
            set => SetValue(ShowSearchProperty, value);
        }

        private void ShowColumnSelectorClick(object sender, RoutedEventArgs e)
        {
            // An explicit TargetDataGrid wins; otherwise the visual tree is searched upward.
            // Finding neither throws rather than opening an empty dialog.
            var targetDataGrid = TargetDataGrid ?? UiExtensions.GetVisualParent<BaseGridView>(this)?.DataGrid;
            if (targetDataGrid is null)
            {
                throw new InvalidOperationException("TargetDataGrid not to set or null");
            }

            var selectorViewModel = SelectorViewModel ?? new ColumnSelectorDialogViewModel();
            // Reset because a reused view model may still hold the result of the previous dialog.
            selectorViewModel.DialogContext.DialogResult = false;
            selectorViewModel.ShowSearch = ShowSearch;
            // Cleared so that columns from an earlier opening are not listed twice.
            selectorViewModel.VisibleColumns.Clear();
            selectorViewModel.HiddenColumns.Clear();

            // Going by DisplayIndex puts VisibleColumns in on-screen order, which the move up and
            // down commands then work on; columns with display indexes 2, 0 and 1 are added in the
            // order 0, 1, 2.
            foreach (var column in targetDataGrid.Columns.OrderBy(d => d.DisplayIndex))
            {
                var showAlways = (bool)column.GetValue(ShowAlwaysProperty);
                var columnInfo = selectorViewModel.CreateColumnInfo(column.Header, column.Visibility == Visibility.Visible,
                    column.DisplayIndex, column, showAlways);
                if (columnInfo.IsVisible)
                {
                    selectorViewModel.VisibleColumns.Add(columnInfo);
                }
                else
                {
                    selectorViewModel.HiddenColumns.Add(columnInfo);
                }
            }

            // This hook runs after both lists are filled, so an override can read or extend them.
            selectorViewModel.InitializeAdditionalColumns();
            selectorViewModel.NumberOfFrozenColumns = targetDataGrid.FrozenColumnCount;

            var createDialog = CreateDialogViewInfo(selectorViewModel);

            // Shown modally over the main window; cancelling or closing without OK gives a result
            // other than true and leaves the grid untouched.
            var result = UIServiceProvider.Instance.Resolve<IApplicationService>().DialogService.ShowDialog(createDialog, Application.Current.MainWindow);
            if (result.DialogResult != true)
            {
                return;
            }

            // Without reordering, only Visibility is toggled and the grid keeps its column order.
            if (!selectorViewModel.CanReorderColumn)
            {
                selectorViewModel.VisibleColumns.ForEach(x =>
                {
                    if (x.Id is DataGridColumn dataGridColumnId)
                    {
                        dataGridColumnId.Visibility = Visibility.Visible;
                    }
                });
                selectorViewModel.HiddenColumns.ForEach(x =>
                {
                    if (x.Id is DataGridColumn dataGridColumnId)
                    {
                        dataGridColumnId.Visibility = Visibility.Collapsed;
                    }
                });
            }
            else
            {
                // reset columns
                targetDataGrid.Columns.Clear();
                // The counter is shared through ref so hidden columns are numbered after visible
                // ones: visible A and B with hidden C get 0, 1 and 2.
                var displayIdx = 0;
                ShowHideColumns(targetDataGrid, selectorViewModel.VisibleColumns, ref displayIdx, Visibility.Visible);
                ShowHideColumns(targetDataGrid, selectorViewModel.HiddenColumns, ref displayIdx, Visibility.Collapsed);
            }

            // Written in both branches, because the view model lowers this value when hiding
            // columns leaves fewer visible columns than frozen ones.
            targetDataGrid.FrozenColumnCount = selectorViewModel.NumberOfFrozenColumns;
        }

        /// <summary>
        /// Re-adds each entry whose Id is a DataGridColumn with the next display index and the
        /// given visibility; entries with any other Id are not added back to the grid.
        /// </summary>
        private static void ShowHideColumns(DataGrid targetDataGrid, IEnumerable<ColumnInfo> columns,
            ref int displayIdx, Visibility visibility)
        {
            foreach (var column in columns)
            {
                if (column.Id is DataGridColumn dataGridColumnId)
                {
                    dataGridColumnId.DisplayIndex = displayIdx++;
                    dataGridColumnId.Visibility = visibility;
                    targetDataGrid.Columns.Add(dataGridColumnId);
                }
            }
        }

        /// <summary>
        /// Pairs a new ColumnSelectorDialog view with the view model. The window sizes to its
        /// content, cannot be resized, opens centred on its owner, shows OK and Cancel, and takes a
        /// localized title.
        /// </summary>
        private DialogViewInfo CreateDialogViewInfo(ColumnSelectorDialogViewModel viewModel)
        {
            var dialog = new ColumnSelectorDialog();
            var dialogOptions = new DialogOptions
            {
                DialogTitle = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_COL_SELECTOR_TITLE"),
                IsDraggable = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowOkButton = true,
                ShowCancelButton = true,
                StartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize
            };

            return new DialogViewInfo(dialog, viewModel, dialogOptions);
        }
    }
}
