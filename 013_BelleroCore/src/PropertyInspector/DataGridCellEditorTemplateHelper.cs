/*
 * Builds property editor items for data grid cells. GetEditorInfo walks up the tree from an
 * element to find the grid item, the column's property name, the enclosing IEditable and its
 * screen id. BuildEditor takes these, builds the editor through the lazily resolved
 * IPropertyEditorBuilder, sets its owner and starts condition actions without awaiting them.
 * RefreshDataGridEditorItem builds a fresh editor for the current application editor and copies
 * its state into an existing item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.TabManagement;
using Bellero.ThemesShared.Controls;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
    public static class DataGridCellEditorTemplateHelper
    {
        /// <summary>
        /// Both services are resolved from UIServiceProvider on first use and then kept in static
        /// fields shared by every caller.
        /// </summary>
        private static IConditionChecker? _conditionChecker;
        private static IPropertyEditorBuilder? _propertyEditorBuilder;

        /// <summary>
        /// Checks the element and its ancestors in order, self first. The first
        /// PropertyObjectGridViewItem DataContext and the first DataGridCell win. The walk stops at
        /// the first DataContext that is an IEditable, so ancestors above it are never examined.
        /// Any tuple member can come back null.
        /// </summary>
        public static (string? PropertyName, PropertyObjectGridViewItem? GridItem, IEditable? Editor, Guid? ScreenUniqueId) GetEditorInfo(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                throw new ArgumentNullException(nameof(dependencyObject));
            }

            PropertyObjectGridViewItem? propertyObjectGridViewItem = null;
            IEditable? editable = null;
            string? propertyName = null;
            foreach (var fe in dependencyObject.EnumerateSelfAndAncestors().OfType<FrameworkElement>())
            {
                if (propertyObjectGridViewItem == null)
                {
                    if (fe.DataContext is PropertyObjectGridViewItem propertyObjectItem)
                    {
                        propertyObjectGridViewItem = propertyObjectItem;
                    }
                }

                if (propertyName == null)
                {
                    if (fe is DataGridCell dataGridCell)
                    {
                        // The name is the column's SortMemberPath, so a column must set it to the
                        // property name for lookups to succeed.
                        propertyName = dataGridCell.Column.SortMemberPath;
                    }
                }

                if (fe.DataContext is IEditable currentEditor)
                {
                    editable = currentEditor;
                    break;
                }
            }

            var screenUniqueId = (editable as IScreenAssociated)?.ScreenUniqueId;
            // Guid.Empty is treated as no screen, so callers see either a real id or null.
            if (screenUniqueId == Guid.Empty)
            {
                screenUniqueId = null;
            }

            return (propertyName, propertyObjectGridViewItem, editable, screenUniqueId);
        }

        /// <summary>
        /// Throws on null name, grid item or editor, and returns null when the property object has
        /// no property of that name.
        /// </summary>
        public static PropertyEditorItem? BuildEditor(string propertyName, PropertyObjectGridViewItem gridItem, IEditable currentEditor, Guid? screenId)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (gridItem == null)
            {
                throw new ArgumentNullException(nameof(gridItem));
            }

            if (currentEditor == null)
            {
                throw new ArgumentNullException(nameof(currentEditor));
            }


            var propertyObject = gridItem.PropertyObject;
            var editor = BuildEditor(propertyName, gridItem, propertyObject, screenId, currentEditor.StoreInfo, currentEditor.GetPropertyEditorProvider());
            if (editor == null)
            {
                return null;
            }

            // The owner is set before condition actions start, so those actions see an editor
            // already tied to its grid row.
            editor.PropertyItemOwner = gridItem;

            // The task is discarded. The editor is returned at once, possibly before the
            // conditions have been applied, and exceptions from the task are not observed here.
            _ = ApplyConditionsAsync(editor, propertyObject, screenId, currentEditor.StoreInfo);
            return editor;
        }

        /// <summary>
        /// Returns silently, changing nothing, in three cases: the current editor is not a
        /// DocumentViewModelBase, its store differs from the item's, or the document does not
        /// handle the row's object.
        /// </summary>
        public static void RefreshDataGridEditorItem(PropertyEditorItem propertyEditorItem, PropertyObjectGridViewItem gridItem)
        {
            if (propertyEditorItem == null)
            {
                throw new ArgumentNullException(nameof(propertyEditorItem));
            }

            if (gridItem == null)
            {
                throw new ArgumentNullException(nameof(gridItem));
            }

            var currentEditor = AppContextProvider.CurrentEditor;
            if (!(currentEditor is DocumentViewModelBase documentModel))
            {
                return;
            }

            if (!StoreInfo.Equals(currentEditor.StoreInfo, propertyEditorItem.Context.StoreInfo))
            {
                return;
            }

            if (!documentModel.IsObjectHandled(gridItem.PropertyObject))
            {
                return;
            }

            var screenId = (currentEditor as IScreenAssociated)?.ScreenUniqueId;


            if (screenId == Guid.Empty)
            {
                screenId = null;
            }

            // The item's DisplayName is the name looked up on the property object, and only
            // CopyPropertiesFrom transfers the new editor's state into the existing item.
            var editor = BuildEditor(propertyEditorItem.DisplayName, gridItem, gridItem.PropertyObject, screenId, currentEditor.StoreInfo, currentEditor.GetPropertyEditorProvider());
            if (editor == null)
            {
                return;
            }

            propertyEditorItem.CopyPropertiesFrom(editor);
        }

        /// <summary>
        /// The build options carry the store, the screen and the editor's custom provider. The grid
        /// item's validation items are added only when present. The result is null if the property
        /// is missing.
        /// </summary>
        private static PropertyEditorItem? BuildEditor(string propertyName, GridViewItem gridItem, PropertyObject propertyObject, Guid? screenId, StoreInfo storeInfo, IPropertyEditorProvider editorProvider)
        {
            var builder = GetPropertyEditorBuilder();
            var buildOptions = new PropertyItemBuildOptions(storeInfo, screenId)
            {
                CustomEditorProvider =  editorProvider,
            };
            if (gridItem.ValidationItems != null)
            {
                buildOptions.ValidationData.Add(gridItem.ValidationItems);
            }

            var property = propertyObject.GetProperty(propertyName);
            if (property != null)
            {
                var editor = builder.BuildEditor(propertyObject, property, buildOptions);

                return editor;
            }

            return null;
        }

        private static IPropertyEditorBuilder GetPropertyEditorBuilder()
        {
            return _propertyEditorBuilder ?? (_propertyEditorBuilder = UIServiceProvider.Instance.Resolve<IPropertyEditorBuilder>());
        }

        private static Task ApplyConditionsAsync(PropertyEditorItem propertyEditorItem, PropertyObject propertyObject, Guid? screenId, StoreInfo storeInfo)
        {
            var conditionChecker = GetConditionChecker();

            // The screen id goes into ObjectInfo only when one exists.
            var objectInfo = screenId == null ? new ObjectInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId) : new ObjectInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, screenId.Value);
            return ConditionActionExecutor.ApplyActionsAsync(objectInfo, propertyEditorItem, storeInfo, conditionChecker, canExecuteSetValue: null);
        }

        private static IConditionChecker GetConditionChecker()
        {
            return _conditionChecker ?? (_conditionChecker = UIServiceProvider.Instance.GetDomainService<IConditionChecker>());
        }


    }
}
