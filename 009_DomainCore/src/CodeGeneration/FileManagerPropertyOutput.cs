/*
 * Handles a file manager's column list, its sort options and two properties that are always
 * dropped; every other property is returned unhandled. Columns become a list of entries with fixed
 * keys. FileSort becomes an object holding only its non-empty options, with column-typed options
 * written as enum member names instead of numbers. A Columns value that is missing or not
 * enumerable, or a FileSort that is not a struct, stops generation with a NotSupported exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.PropertySystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class FileManagerPropertyOutput : ScreenObjectPropertyGenerator
    {
        public FileManagerPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            // Handled starts as true, so each recognised case only sets ignore or a value; the
            // default branch clears it.
            var isHandled = true;
            var ignore = false;
            var propertyName = property.Name;
            object propertyValue = null;

            // This list is created on every call but is filled and returned only for Columns.
            List<PropertyOutput> value = new();
            switch (property.Name)
            {
                case "Columns":
                    if (PropertyObject.GetValue("Columns") is not IEnumerable columns)
                    {
                        throw Exceptions.NotSupported("Columns cannot be null ");
                    }

                    value.AddRange(GenerateColumnsOutput(columns));
                    propertyValue = value;
                    break;

                case "$AvailableColumns":
                case "IsShowDefaultColumns":
                    ignore = true;
                    break;

                case "FileSort":
                    PropertyOutput sortPropertyOutput = new();
                    if (PropertyObject.GetValue("FileSort") is not IStructProperty structProperty)
                    {
                        throw Exceptions.NotSupported("FileSort cannot be null ");
                    }

                    AddColumnNameAndValueToPropertyOutput(structProperty, sortPropertyOutput);
                    // If every sort option was skipped, FileSort is handled but ignored rather
                    // than emitted empty.
                    if (sortPropertyOutput.Count == 0)
                    {
                        ignore = true;
                    }
                    else
                    {
                        propertyValue = sortPropertyOutput;
                    }

                    break;

                default:
                    isHandled = false;
                    break;
            }

            return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((isHandled,
                ignore,
                propertyName,
                propertyValue));
        }

        /// <summary>
        /// Copies each sort option under its short name after reading it by full name, skipping
        /// null or empty values and an Order of 0.
        /// </summary>
        private void AddColumnNameAndValueToPropertyOutput(IStructProperty sortOptionsProperties,
            PropertyOutput sortPropertyObject)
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

                //Converting property value (int) to string
                if (property.Type == "FileManagerColumns" &&
                    Enum.TryParse(propertyValue.ToString(), out FileManagerColumns fileManagerColumnsValue))
                {
                    sortPropertyObject.Add(property.Name, fileManagerColumnsValue.ToString());
                }
                else
                {
                    sortPropertyObject.Add(property.Name, propertyValue);
                }
            }
        }

        private IEnumerable<PropertyOutput> GenerateColumnsOutput(IEnumerable columns)
        {
            // Conversion is lazy; AddRange in the caller runs it once.
            return columns.Cast<object>().Select(column => GenerateColumnOutput(column as IStructProperty));
        }

        /// <summary>
        /// Each column gets the same fixed keys read from the column struct, with
        /// ConverterParameter.Format nested under ConverterParameter. This matches the alarm
        /// summary's column layout.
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
    }
}
