/*
 * Turns an alarm summary's stored properties into output entries, overriding only the properties
 * it recognises. Row colour converters are built from ColorMode and per-status or per-severity
 * brush properties. The alarm groups binding becomes a filter emitted under the name ColumnFilter.
 * Of the three column lists, only the one matching AlarmMode is emitted. Sort options are cut down
 * to their non-empty entries, and the available-column lists are dropped. Several helpers unbox
 * AlarmMode, so its stored value must be a boxed AlarmMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Shared.Extensions;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmSummaryPropertyOutput : ScreenObjectPropertyGenerator
    {
        public AlarmSummaryPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        /// <summary>
        /// The tuple holds the handled flag, the ignore flag, the name to emit and the value.
        /// propertyName starts as the property's own name, and only the AlarmGroups branch replaces
        /// it.
        /// </summary>
        protected override async Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            var isHandled = false;
            var ignore = false;
            var propertyName = property.Name;
            object propertyValue = null;

            switch (property.Name)
            {
                // Both converters share one builder; the property name decides whether FillColor
                // or TextColor brushes are read.
                case "RowBackgroundConverter":
                case "RowForegroundConverter":
                    isHandled = true;
                    propertyValue = GenerateRowBackgroundConverter(property.Name);
                    break;

                case "AlarmMode":
                    propertyValue = PropertyObject.GetValue("AlarmMode");
                    break;

                // The helper always reports the property as handled and returns the name
                // ColumnFilter, so the group filter leaves under that name instead of AlarmGroups.
                case "AlarmGroups":
                    (isHandled, propertyName, propertyValue) = await GenerateOutputForAlarmGroupsProperty()
                        .ConfigureAwait(false);
                    break;

                case "Columns":
                case "ColumnsActive":
                case "ColumnsHistorical":
                    // ColumnsActive is used only in Active mode, ColumnsHistorical only in
                    // Historical mode, and plain Columns only when AlarmMode holds the enum's zero
                    // value. Every list that does not match is handled and ignored.
                    if (!IsColumnsPropertyForAlarmMode(property.Name))
                    {
                        isHandled = true;
                        ignore = true;
                        break;
                    }

                    // The data comes from whichever of the three column properties is selected.
                    if (PropertyObject.GetValue(property.Name) is not IEnumerable columns)
                    {
                        // A selected column list that is null or not enumerable stops generation
                        // with a NotSupported exception.
                        throw Exceptions.NotSupported("Columns cannot be null ");
                    }

                    List<PropertyOutput> columnsOutput = [];
                    // AddRange enumerates the lazy Select at once, so every column is converted
                    // here.
                    columnsOutput.AddRange(GenerateColumnsOutput(columns));
                    isHandled = true;
                    propertyValue = columnsOutput;
                    break;

                // The available-column lists are handled and always ignored, whatever the mode.
                case "$AvailableColumns":
                case "$AvailableColumnsActive":
                case "$AvailableColumnsHistorical":
                    isHandled = true;
                    ignore = true;
                    break;

                case "Sort":
                    PropertyOutput sortPropertyOutput = new();
                    if (PropertyObject.GetValue("Sort") is not IStructProperty structProperty)
                    {
                        throw Exceptions.NotSupported("sort cannot be null ");
                    }

                    AddNamePropertyToPropertyOutput(structProperty, sortPropertyOutput);
                    // If every sort option was skipped, Sort is ignored rather than emitted as an
                    // empty object.
                    if (sortPropertyOutput.Count == 0)
                    {
                        isHandled = true;
                        ignore = true;
                    }
                    else
                    {
                        isHandled = true;
                        propertyValue = sortPropertyOutput;
                    }

                    break;
            }

            return (isHandled, ignore, propertyName, propertyValue);
        }

        /// <summary>
        /// Decides whether a column property belongs to the current mode. The unboxing cast throws
        /// if AlarmMode is null or is not stored as an AlarmMode.
        /// </summary>
        private bool IsColumnsPropertyForAlarmMode(string columnsPropertyName)
        {
            var alarmMode = (AlarmMode)PropertyObject.GetValue("AlarmMode");

            switch (columnsPropertyName)
            {
                case "ColumnsActive":
                    return alarmMode == AlarmMode.Active;

                case "ColumnsHistorical":
                    return alarmMode == AlarmMode.Historical;

                default:
                    // Plain Columns, and any other name that reaches here, matches only the enum's
                    // zero value.
                    return alarmMode == default(AlarmMode);
            }
        }

        /// <summary>
        /// Builds the group filter. With Active mode and ExceptRTN set, the result is an
        /// AndCriteria holding a Status NEQ Return criterion followed by the group OrCriteria.
        /// Otherwise the result is the OrCriteria itself, or null when AlarmGroups is not a binding
        /// with sources.
        /// </summary>
        private async Task<(bool isHandled, string propertyName, object propertyValue)>
            GenerateOutputForAlarmGroupsProperty()
        {
            var alarmMode = (AlarmMode)PropertyObject.GetValue("AlarmMode");
            // ExceptRTN is unboxed directly, so it must hold a bool even though it only matters in
            // Active mode.
            var exceptRtn = (bool)PropertyObject.GetValue("ExceptRTN");

            PropertyOutput statusCriterion = null;
            var statusCriteria = new List<PropertyOutput>();
            bool hasStatusCriteria = false;

            if (alarmMode == AlarmMode.Active &&
                exceptRtn)
            {
                hasStatusCriteria = true;
                var statusCriteriaOutput = new PropertyOutput
                {
                    ["Type"] = "Criteria",
                    ["Column"] = "Status",
                    ["Condition"] = "NEQ",
                    ["Data"] = "Return"
                };

                statusCriteria.Add(statusCriteriaOutput);

                // The AndCriteria wrapper gets its Criterias list only after the group criteria
                // are known, further down.
                statusCriterion = new PropertyOutput
                {
                    ["Type"] = "AndCriteria"
                };
            }

            object orCriteria = null;

            // The pattern needs a BindingValue whose BindingSources is non-null; any other value
            // leaves orCriteria null. An empty source list still produces an OrCriteria with no
            // criteria.
            if (PropertyObject.GetValue("AlarmGroups") is BindingValue {BindingSources: { }} alarmGroups)
            {
                List<PropertyOutput>
                    criteria = new List<PropertyOutput>(alarmGroups.BindingSources.Count);

                await alarmGroups.BindingSources.ForEachAsync(async b =>
                    {
                        // A system error group is kept only when it is enabled; sources of every
                        // other object type are always added.
                        if (b.ObjectType == ObjectType.SystemError &&
                            !await IsSystemErrorGroupEnabled(b, CodeGenerationContext).ConfigureAwait(false))
                        {
                            //Ignore disabled system error group
                            return;
                        }
                        // Each kept source becomes an equality test of the Group Name column
                        // against the source's full object name.
                        criteria.Add(new PropertyOutput
                        {
                            ["Type"] = "Criteria",
                            ["Column"] = "Group Name",
                            ["Condition"] = "EQ",
                            ["Data"] = b.ObjectFullName
                        });
                    })
                    .ConfigureAwait(false);

                PropertyOutput groupNamesOrCriterias = new PropertyOutput
                {
                    ["Type"] = "OrCriteria",
                    ["Criterias"] = criteria
                };

                orCriteria = groupNamesOrCriterias;
            }

            // Example: Active mode, ExceptRTN set, groups A and B gives AndCriteria { Criterias: [
            // Status NEQ Return, OrCriteria { Criterias: [ Group Name EQ A, Group Name EQ B ] } ]
            // }.
            if (hasStatusCriteria)
            {
                statusCriteria.Add(orCriteria as PropertyOutput);
                statusCriterion.Add("Criterias", statusCriteria);
                orCriteria = statusCriterion;
            }

            return (true, "ColumnFilter", orCriteria);
        }

        /// <summary>
        /// Returns true only when the source has an ObjectId, the cache returns a property
        /// collection for it on this screen, and that collection's Enable value is true. A missing
        /// id, collection or Enable value counts as disabled.
        /// </summary>
        private async Task<bool> IsSystemErrorGroupEnabled(BindingSource bindingSource, CodeGenerationContext codeGenerationContext)
        {
            if (!bindingSource.ObjectId.HasValue)
            {
                return false;
            }

            var systemPropertyCollection = await codeGenerationContext.PropertyValueCache.GetPropertiesAsync(
                ObjectType.SystemError, bindingSource.ObjectId.Value, ScreenId).ConfigureAwait(false);

            return systemPropertyCollection != null && systemPropertyCollection.TryGetPropertyValue<bool>("Enable", out var enable) && enable;
        }

        /// <summary>
        /// Copies each sort option's value under its short name after reading it by full name. Null
        /// or empty values are skipped, and so is an Order of 0. For example, an option holding
        /// "Time" together with an Order of 0 yields only the first entry.
        /// </summary>
        private void AddNamePropertyToPropertyOutput(IStructProperty sortOptionsProperties,
            PropertyOutput sortPropertyOutput)
        {
            foreach (IProperty property in sortOptionsProperties)
            {
                object propertyValue = PropertyObject.GetValue(property.FullName);

                if (string.IsNullOrEmpty(propertyValue?.ToString()))
                {
                    continue;
                }

                if (property.Name == "Order" && propertyValue.ToString() == "0")
                {
                    continue;
                }

                sortPropertyOutput.Add(property.Name, propertyValue);
            }
        }

        private IEnumerable<PropertyOutput> GenerateColumnsOutput(IEnumerable columns)
        {
            return columns.Cast<object>().Select(column => GenerateColumnOutput(column as IStructProperty));
        }

        /// <summary>
        /// Every column gets the same fixed keys, each read from the column struct by name.
        /// ConverterParameter.Format is a nested path, read into a nested ConverterParameter
        /// object.
        /// </summary>
        private PropertyOutput GenerateColumnOutput(IStructProperty column)
        {
            return new PropertyOutput
            {
                ["Title"] = GetValueFromStructProperty("Title", column),
                ["Width"] = GetValueFromStructProperty("Width", column),
                ["Name"] = GetValueFromStructProperty("Name", column),
                ["TitleLayoutOverride"] = GetValueFromStructProperty("TitleLayoutOverride", column),
                ["TitleHorizontalAlignment"] = GetValueFromStructProperty("TitleHorizontalAlignment", column),
                ["TitleVerticalAlignment"] = GetValueFromStructProperty("TitleVerticalAlignment", column),
                ["ContentLayoutOverride"] = GetValueFromStructProperty("ContentLayoutOverride", column),
                ["ContentHorizontalAlignment"] = GetValueFromStructProperty("ContentHorizontalAlignment", column),
                ["ContentVerticalAlignment"] = GetValueFromStructProperty("ContentVerticalAlignment", column),
                ["Converter"] = GetValueFromStructProperty("Converter", column),
                ["ConverterParameter"] = new PropertyOutput
                {
                    ["Format"] = GetValueFromStructProperty("ConverterParameter.Format", column),
                }
            };
        }

        /// <summary>
        /// Pairs the stored converter with a colour map. For example, RowForegroundConverter reads
        /// RowForegroundConverter.Converter and brushes such as ActiveTextColor and AckTextColor,
        /// while RowBackgroundConverter reads the FillColor brushes.
        /// </summary>
        private PropertyOutput GenerateRowBackgroundConverter(string propertyName)
        {
            var colorPropertyName = propertyName == "RowBackgroundConverter" ? "FillColor" : "TextColor";

            return new PropertyOutput
            {
                ["Converter"] = PropertyObject.GetValue($"{propertyName}.Converter"),
                ["ConverterParameter"] = GenerateConverterParameter(colorPropertyName)
            };
        }

        private PropertyOutput GenerateConverterParameter(string colorPropertyName)
        {
            // ColorMode.Status keys rows by Status with four entries; any other ColorMode keys
            // them by Alarm Severity with three entries. The cast requires ColorMode to be stored
            // as a ColorMode.
            if ((ColorMode)PropertyObject.GetValue("ColorMode") == ColorMode.Status)
            {
                return new PropertyOutput
                {
                    ["Key"] = "Status",
                    ["Values"] = new List<PropertyOutput>()
                    {
                        GenerateAlarmConverterParameterValueOutput("Active", colorPropertyName),
                        GenerateAlarmConverterParameterValueOutput("Ack", colorPropertyName),
                        GenerateAlarmConverterParameterValueOutput("Return", colorPropertyName),
                        GenerateAlarmConverterParameterValueOutput("UnAck", colorPropertyName)
                    }
                };
            }

            return new PropertyOutput
            {
                ["Key"] = "Alarm Severity",
                ["Values"] = new List<PropertyOutput>()
                {
                    GenerateAlarmConverterParameterValueOutput("Severity1", colorPropertyName),
                    GenerateAlarmConverterParameterValueOutput("Severity2", colorPropertyName),
                    GenerateAlarmConverterParameterValueOutput("Severity3", colorPropertyName)
                }
            };
        }

        /// <summary>
        /// Severity names keep only their last character as the id. So "Severity2" with "FillColor"
        /// gives the id '2', a char and not a string, and reads Severity2FillColor. Status names
        /// such as "Ack" keep the whole name and read AckFillColor.
        /// </summary>
        private PropertyOutput GenerateAlarmConverterParameterValueOutput(string colorMode, string colorPropertyName)
        {
            return new PropertyOutput
            {
                ["id"] = colorMode.StartsWith("Severity", StringComparison.Ordinal) ? colorMode.Last() : colorMode,
                ["rowcolor"] =
                    PropertyOutputHelper.GenerateBrushOutput(
                        PropertyObject.GetValue($"{colorMode}{colorPropertyName}") as IStructProperty)
            };
        }
    }
}
