/*
 * Applies a patch that replaces the selected columns of a list property on a graphic object. The
 * public method checks that the value is a comma-separated list of known column names. It then
 * saves the non-default values of the existing list items that stay selected and clears the list.
 * Next it rebuilds one item per selected column and writes the saved values back at each column's
 * new position. The change and the bindings to drop are reported through the caller's
 * ChangeResult.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Patcher class for patch operations on the selected columns property.
    /// </summary>
    internal class ColumnsPropertyPatcher
    {
        /// <summary>
        /// Source of the list property definitions whose child items' default Name values give the
        /// column names a list accepts.
        /// </summary>
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        #region " Constructors "

        /// <summary>
        /// Instantiate a new instance of <see cref="ColumnsPropertyPatcher"/> class.
        /// </summary>
        /// <param name="propertyDefinitionStore">The <see cref="IPropertyDefinitionStore"/> instance.</param>
        public ColumnsPropertyPatcher(IPropertyDefinitionStore propertyDefinitionStore)
        {
            _propertyDefinitionStore = propertyDefinitionStore ?? throw new ArgumentNullException(nameof(propertyDefinitionStore));
        }

        #endregion

        #region " Public Methods "

        /// <summary>
        /// Applies a patch operation on the property.
        /// </summary>
        /// <param name="propertyObject">The graphic object which contains the property.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="screenId">The id of the screen.</param>
        /// <param name="patchResults">The result of the patch operation.</param>
        public void ApplySelectedColumnsPatch(
            PropertyObject propertyObject,
            PatchOperation operation,
            Guid? screenId,
            ChangeResult<PropertyObject> patchResults)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (operation == null)
            {
                throw new ArgumentNullException(nameof(operation));
            }

            if (patchResults == null)
            {
                throw new ArgumentNullException(nameof(patchResults));
            }

            // Split plus Distinct keeps the first occurrence of each name in order, so
            // "Time,Text,Time" gives [Time, Text]. Split always returns at least one element, so
            // columns is never empty.
            if (!(operation.Value is string propertyValue) || !(propertyValue.Split(',').Distinct().ToList() is List<string> columns))
            {
                throw new NotSupportedException($"Invalid value for {operation.Path} property. Value should be comma separated column names.");
            }

            // Takes the list property name by dropping the prefix, so the path "$AvailableColumns"
            // yields "Columns". The path must start with that prefix and be at least as long as
            // it, or Substring gives a wrong name or throws.
            var availableColumnsPropertyName = operation.Path.Substring("$Available".Length);

            if (!IsAvailableColumnsValid(propertyObject, availableColumnsPropertyName, columns))
            {
                throw new NotSupportedException($"Invalid value for {operation.Path} property. Invalid column names.");
            }

            var availableColumnsProperty = (IListProperty)propertyObject.GetProperty(availableColumnsPropertyName);
            // The backup has to be taken before the list is cleared, because clearing discards the
            // item values being saved.
            var backup = CreateBackupAndAddBindingsToRemove(availableColumnsProperty, columns, patchResults);
            if (availableColumnsProperty.Any())
            {
                availableColumnsProperty.RemoveRange(0, availableColumnsProperty.Count);
            }
            // The path's own value is set to the deduplicated names, so repeated names in the
            // request are not stored.
            propertyObject.SetValue(operation.Path, string.Join(",", columns));

            // Adds one fresh item per selected column in the requested order. Their customised
            // values come only from the backup that is restored next.
            availableColumnsProperty.Add(columns.Count, PropertyCopyOption.RemoveMissingProperties);
            RestoreBackup(propertyObject, columns, backup);

            var changeInfo = new ChangeInfo(
                propertyObject.Type,
                propertyObject.SubType,
                propertyObject.UniqueId,
                propertyObject.Name,
                screenId);
            // Both the selection property and the list property are reported as updated, since
            // both were rewritten.
            changeInfo.PropertyFullNames.Add(operation.Path);
            changeInfo.PropertyFullNames.Add(availableColumnsProperty.FullName);
            patchResults.Changes.Add(ChangeType.Update, changeInfo);
            patchResults.ListChanges.Add(new ListChange(propertyObject.UniqueId, availableColumnsPropertyName, 0));
        }
        #endregion

        #region " Private Methods "
        /// <summary>
        /// For each selected column at position index, it rewrites every saved full name so that
        /// its second segment becomes that position. For example, values saved for the item that
        /// sat at position 3 move to 0 when that column is now listed first. Columns with no backup
        /// entry keep the defaults of the new item.
        /// </summary>
        private static void RestoreBackup(PropertyObject propertyObject, IList<string> availableColumns, Dictionary<string, List<(string, object)>> backup)
        {
            for (var index = 0; index < availableColumns.Count; index++)
            {
                if (backup.TryGetValue(availableColumns[index], out var backupPropertyValues))
                {
                    foreach (var (propertyFullName, propertyValue) in backupPropertyValues)
                    {
                        var propertyNames = propertyFullName.SplitPropertyNames();
                        propertyNames[1] = index.ToString(CultureInfo.InvariantCulture);
                        var newPropertyFullName = propertyNames.CombinePropertyNames();

                        propertyObject.SetValue(newPropertyFullName, propertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if every requested name, compared ordinally, is the default Name of
        /// some child in the list's definition. Children without a Name default are ignored.
        /// </summary>
        private bool IsAvailableColumnsValid(PropertyObject propertyObject, string columnsPropertyName, IList<string> availableColumns)
        {
            var colmunPropertyName = columnsPropertyName;
            // For this subtype, the definition is looked up under the name the default value
            // manager returns rather than under the parsed list name.
            if (propertyObject.SubType == "AlarmSummary")
            {
                colmunPropertyName = GraphicObjectDefaultValueManager.GetAlarmSummaryActiveColumnName(propertyObject);
            }

            var listPropertyDefinition = _propertyDefinitionStore.GetPropertyDefinition(propertyObject.Type, propertyObject.SubType, colmunPropertyName);
            if (listPropertyDefinition == null)
            {
                throw new PropertyDefinitionNotFoundException(propertyObject.Type, propertyObject.SubType, columnsPropertyName);
            }

            var availableColumnNames = listPropertyDefinition.Children.Select(c => c.Children["Name"]?.DefaultValue?.ToString())
                                                                               .Where(n => n != null)
                                                                               .ToHashedSet(StringComparer.Ordinal);
            return availableColumns.All(availableColumnNames.Contains);
        }

        /// <summary>
        /// Maps each existing item's Name to its non-default single values, with null for items
        /// that are no longer selected. Along the way it queues the binding id of every non-default
        /// binding value for removal, including values on kept columns.
        /// </summary>
        private static Dictionary<string, List<(string FullName, object Value)>> CreateBackupAndAddBindingsToRemove(
            IListProperty columnsProperty,
            IList<string> availableColumns,
            ChangeResult<PropertyObject> patchResult)
        {
            var backup = new Dictionary<string, List<(string, object)>>();

            foreach (var columnProperty in columnsProperty.Cast<IStructProperty>())
            {
                var propertyName = columnProperty.GetValueOrDefault<string>("Name", string.Empty);
                List<(string FullName, object Value)> backupList = null;
                if (availableColumns.Contains(propertyName))
                {
                    backupList = new List<(string FullName, object Value)>();
                }

                // An item can repeat multiple time in the columns property, so we can contain multiple lists
                // For the same item. We will overwrite it now, but restore it later.
                backup[propertyName] = backupList;
                columnProperty.EnumerateAllProperties()
                    .OfType<ISingleValueProperty>()
                    .Where(property => !property.IsDefault())
                    .ForEach(property =>
                    {
                        if (property.Value is BindingValue bindingValue)
                        {
                            patchResult.BindingIdsToRemove.Add(bindingValue.BindingId);
                        }

                        // Values are saved only for items whose name is still selected, because
                        // backupList is null otherwise.
                        backupList?.Add((property.FullName, property.Value));
                    });
            }

            return backup;
        }
        #endregion
    }
}
