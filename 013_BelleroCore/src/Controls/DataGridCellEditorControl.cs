/*
 * Content control placed in a data grid cell that fills its own Content with a property editor the
 * first time it is templated or loaded. The editor is built from the cell information that
 * DataGridCellEditorTemplateHelper gathers, and only when the item marks that property as
 * editable.
 */
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.PropertyInspector;
using Bellero.Core.TabManagement;
using Domain.Core.Common;
using Caliburn.Micro;

namespace Bellero.Core.Controls
{
    public class DataGridCellEditorControl : ContentControl
    {
        static DataGridCellEditorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridCellEditorControl), new FrameworkPropertyMetadata(typeof(DataGridCellEditorControl)));
        }

        public DataGridCellEditorControl()
        {
            Loaded += OnLoaded;
        }

        public override void OnApplyTemplate()
        {
            SetEditorItem();
            base.OnApplyTemplate();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetEditorItem();
        }

        private void SetEditorItem()
        {
            // Content is only created while empty, so the calls from both OnApplyTemplate and
            // Loaded build the editor at most once; a null result leaves Content empty and lets a
            // later call try again.
            if (Content == null)
                Content = CreateEditorItem();
        }

        private PropertyEditorItem CreateEditorItem()
        {
            var (propertyName, item, store, reference) = DataGridCellEditorTemplateHelper.GetEditorInfo(this);
            // Missing property name, item or store means the cell has nothing to edit yet, so no
            // editor is built.
            if (propertyName == null || item == null || store == null) return null;
            if (item.IsEditable[propertyName]) return DataGridCellEditorTemplateHelper.BuildEditor(propertyName, item, store, reference);
            return null;
        }
    }
}
