/*
 * Migrates legacy alarm summary widget properties into the current property model. Initialize runs
 * first and writes AlarmMode straight from the legacy list, so that TrySetPropertyValue can later
 * read the mode when the column lists arrive. Of the three legacy column lists, only the one that
 * matches the mode is rebuilt into Columns. Its display order and $AvailableColumns come from the
 * legacy column names or from Sort indices. A filter with SystemErrorGroup switched on, or with
 * non-empty AlarmGroups contents, is queued as a legacy binding for AlarmGroups, and every other
 * name falls through to the base converter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Widgets;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility
{
    internal class AlarmSummaryConverter : ObjectCompatibleBaseConverter
    {
        public AlarmSummaryConverter(VersionMigration._3_4.MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter) : base(migrationContext, screenModelSchemaConverter)
        {
        }

        internal override void Initialize(PropertyObject propertyObject, IEnumerable<IDictionary<string, object>> enumerable)
        {
            // Takes the first legacy entry named AlarmMode; any later entry with the same name is
            // not read.
            var widgetModelDictionary = enumerable.FirstOrDefault(propertyInfo => propertyInfo.TryGetValue(Constants.Name, out string name) && name == "AlarmMode");
            if (widgetModelDictionary == null)
            {
                // With no AlarmMode entry, the property keeps its current value, and the column
                // migration later reads that value.
                return;
            }

            (propertyObject.GetProperty("AlarmMode") as IPropertyInternal)?.SetValueInternal(widgetModelDictionary[Constants.Value]);
        }

        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (fullName == "AlarmMode")
            {
                // AlarmMode was already written by Initialize, so the per-property pass skips it.
                return SetValueResult.Ignore;
            }
            if (fullName == "ColumnsActive" || fullName == "ColumnsHistorical" || fullName == nameof(AlarmSummary.Columns))
            {
                if (!value.TryGetValue(Constants.Value, out List<object> columnValues))
                {
                    return SetValueResult.Ignore;
                }

                // Reads the mode written by Initialize, or the property's existing value if there
                // was no legacy entry. For a mode other than Log, Active or Historical, the filter
                // below lets every list through, and each one rebuilds Columns in turn.
                var alarmMode = (AlarmMode) propertyObject.GetValue("AlarmMode");
                // Only the column list that matches the mode is used: Log uses Columns, Active
                // uses ColumnsActive, Historical uses ColumnsHistorical. The other lists are
                // dropped.
                if ((alarmMode == AlarmMode.Log) && (fullName != nameof(AlarmSummary.Columns))
                    || (alarmMode == AlarmMode.Active) && (fullName != nameof(AlarmSummary.ColumnsActive))
                    || (alarmMode == AlarmMode.Historical) && (fullName != nameof(AlarmSummary.ColumnsHistorical)))
                {
                    return SetValueResult.Ignore;
                }

                // The definition's children give the default column names by position, and the
                // dictionary keys them 0, 1, 2 and so on, so that Sort indices can look them up.
                var alarmSummaryPropertyDefinitions = this.MigrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyDefinitionStore>().GetPropertyDefinition(ObjectType.Screen, nameof(AlarmSummary), fullName);
                var columns = alarmSummaryPropertyDefinitions.Children.Select((v, i) => new { ColumnName = v.Children["Name"].DefaultValue.ToString(), index = i }).ToDictionary(x => x.index);

                if (value.TryGetValue("Sort", out List<object> valuesCollection))
                {
                    // Each Sort entry is an index into the definition's children. For example,
                    // Sort [2,0] with children Time, Message, State gives ["State","Time"]. An
                    // index with no matching child throws KeyNotFoundException.
                    var columnList = valuesCollection.ConvertAll(x => Convert.ToInt16(x, CultureInfo.InvariantCulture)).Select(x => columns[x].ColumnName).ToList();
                    ((propertyObject.GetProperty("$AvailableColumns") as IPropertyInternal))?.SetValueInternal(string.Join(",", GetAvailableColumnNames(columnValues, columnList)));
                    UpdateColumns(columnList, ref propertyObject, columnValues);
                }
                else
                {
                    // Without Sort, the Name values found in the legacy columns give both the
                    // order and the available list.
                    var columnList = GetAvailableColumnNames(columnValues).ToList();
                    ((propertyObject.GetProperty("$AvailableColumns") as IPropertyInternal))?.SetValueInternal(string.Join(",", columnList));
                    UpdateColumns(columnList, ref propertyObject, columnValues);
                }
                // Columns was written directly, so even the list that matched the mode returns
                // Ignore.
                return SetValueResult.Ignore;
            }

            if (fullName == nameof(AlarmSummary.ColumnFilter))
            {
                if (!value.TryGetValue(Constants.Value, out List<object> objValue))
                {
                    return SetValueResult.Ignore;
                }

                // Set by the first entry that enables group filtering; the scan stops at that
                // entry.
                var columnFilter = false;
                foreach (var obj in objValue.OfType<IDictionary<string, object>>())
                {
                    var name = obj.GetStringValueOrEmpty(Constants.Name);
                    
                    // SystemErrorGroup counts only when its value parses to true; a false or
                    // unparsable value moves on to the next entry.
                    if (name.Equals("SystemErrorGroup", StringComparison.OrdinalIgnoreCase) && obj.GetStringValueOrEmpty(Constants.Value).TryParseToBoolean(out var result) && result)
                    {
                        columnFilter = true;
                        break;
                    }

                    // AlarmGroups counts only when Value.Source.Contents is a list with at least
                    // one item. Any missing or mistyped level makes the condition false.
                    if (name.Equals("AlarmGroups", StringComparison.OrdinalIgnoreCase)
                        && obj.TryGetValue(Constants.Value, out var valueDictionaryObj)
                        && valueDictionaryObj is IDictionary<string, object> valueObject
                        && valueObject.TryGetValue(Constants.Source, out var alarmGroupDictionaryObj)
                        && alarmGroupDictionaryObj is IDictionary<string, object> alarmGroupFilterSource
                        && alarmGroupFilterSource.TryGetValue("Contents", out var alarmGroupFilterContentsListObj)
                        && alarmGroupFilterContentsListObj is IList<object> alarmGroupFilterContentsList
                        && alarmGroupFilterContentsList.Any())
                    {
                        columnFilter = true;
                        break;
                    }
                }

                if (columnFilter)
                {
                    // The whole legacy filter dictionary goes in as the binding source, and
                    // TargetObject ties the binding to this widget.
                    ScreenModelSchemaConverter.LegacyBindingConversionResult.Bindings.Add(new LegacyBindingConversionData
                    {
                        TargetPropertyFullName = nameof(AlarmSummary.AlarmGroups), BindingData = new Dictionary<string, object>
                        {
                            { "BindingType", nameof(AlarmSummary.AlarmGroups) },
                            { Constants.Source, value }
                        },
                        TargetObject = propertyObject
                    });
                }

                // Returns Ignore whether or not a binding was queued, because nothing is set on
                // the property directly.
                return SetValueResult.Ignore;

            }
            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }

        /// <summary>
        /// Walks the legacy column entries that are dictionaries whose Value is a list. For each
        /// one it takes the Value of the first child named "Name". When a column has no such name
        /// and sortColumnList is given, the name at the same position in sortColumnList fills in.
        /// The position counts only entries of that shape, and a position past the end of
        /// sortColumnList throws.
        /// </summary>
        private static IEnumerable<string> GetAvailableColumnNames(IEnumerable<object> columnValues, IList<string> sortColumnList = null)
        {
            var availableColumnNames = new List<string>();
            var index = 0;
            foreach (var obj in columnValues)
            {
                var flag = false;
                if (obj is Dictionary<string, object> innerObj)
                {
                    if (innerObj[Constants.Value] is List<object> innerValue)
                    {
                        var value = from morInnerValue in innerValue.OfType<Dictionary<string, object>>() where morInnerValue.TryGetValue("Name", out string name) && name == "Name" select morInnerValue;
                        foreach (var moreInnerValue in value)
                        {
                            if (moreInnerValue.TryGetValue(Constants.Value, out var columnName))
                            {
                                availableColumnNames.Add(columnName.ToString());
                                flag = true;
                                break;
                            }
                        }

                        if (sortColumnList != null && !flag)
                        {
                            availableColumnNames.Add(sortColumnList[index]);
                        }

                        index++;
                    }
                }
            }

            if (sortColumnList != null)
            {
                // If any collected name is missing from sortColumnList, the collected list is
                // returned; otherwise the Sort order is. For example, collected [Time, State] with
                // Sort [State, Time] returns [State, Time], while collected [Time, Custom] returns
                // itself.
                IList<string> arrangedColumns = availableColumnNames.Any(c => sortColumnList.IndexOf(c) < 0) ? availableColumnNames : sortColumnList;

                return arrangedColumns;
            }

            return availableColumnNames;
        }

        /// <summary>
        /// Clears Columns and adds one element per name, keeping property ids. It then lets the
        /// schema converter fix full names and copy the struct values from the legacy column data.
        /// Columns is the target whichever legacy list supplied the data.
        /// </summary>
        private void UpdateColumns(List<string> columnNames, ref PropertyObject propertyObject, List<object> columnValues)
        {
            var colprop = (IListProperty) propertyObject.GetProperty(nameof(AlarmSummary.Columns));
            colprop.RemoveRange(0, colprop.Count);
            colprop.Add(columnNames.Count, PropertyCopyOption.KeepPropertyId);
            ScreenModelSchemaConverter.UpdateColumnFullNames(colprop, columnValues);
            ScreenModelSchemaConverter.UpdateStructProperty(propertyObject, columnValues, colprop, columnNames);
        }
    }
}
