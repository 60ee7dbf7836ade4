/*
 * Handles only an ingredient viewer's Columns; every other property is returned unhandled and not
 * ignored. Each column becomes a fixed set of title, width, name and layout keys. Converter keys
 * are added only to the column named Different, and only while ShowComparedResult is true. A
 * Columns value that is missing or not enumerable stops generation with a NotSupported exception.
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
    internal class IngredientViewerPropertyOutput : ScreenObjectPropertyGenerator
    {
        public IngredientViewerPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            Domain.Core.CodeGeneration.CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            var propertyName = property.Name;
            object propertyValue;

            if (property.Name == "Columns")
            {
                if (PropertyObject.GetValue("Columns") is not IEnumerable columns)
                {
                    throw Exceptions.NotSupported("Columns cannot be null ");
                }

                // AddRange enumerates the lazy Select at once, so each column is converted here.
                List<PropertyOutput> columnOutput = new();
                columnOutput.AddRange(GenerateColumnsOutput(columns));
                propertyValue = columnOutput;
            }
            else
            {
                return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((false,
                    false, propertyName,
                    null));
            }

            return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((true, false,
                propertyName, propertyValue));
        }

        private IEnumerable<PropertyOutput> GenerateColumnsOutput(IEnumerable columns)
        {
            return columns.Cast<object>().Select(column => GenerateColumnOutput(column as IStructProperty));
        }

        private PropertyOutput GenerateColumnOutput(IStructProperty column)
        {
            // Name is converted to a string once, so the same value is both emitted and compared
            // with "Different".
            var columnName = Domain.Core.Common.PrimitiveValueConverter.ConvertToString(GetValueFromStructProperty(
                "Name", column));
            
            var columnOutput = new PropertyOutput
            {
                ["Title"] = GetValueFromStructProperty("Title", column),
                ["Width"] = GetValueFromStructProperty("Width", column),
                ["Name"] = columnName,
                ["TitleLayoutOverride"] = GetValueFromStructProperty("TitleLayoutOverride", column),
                ["TitleHorizontalAlignment"] = GetValueFromStructProperty("TitleHorizontalAlignment", column),
                ["TitleVerticalAlignment"] = GetValueFromStructProperty("TitleVerticalAlignment", column),
                ["ContentLayoutOverride"] = GetValueFromStructProperty("ContentLayoutOverride", column),
                ["ContentHorizontalAlignment"] = GetValueFromStructProperty("ContentHorizontalAlignment", column),
                ["ContentVerticalAlignment"] = GetValueFromStructProperty("ContentVerticalAlignment", column)
            };

            // Because of short-circuit evaluation, ShowComparedResult is unboxed only when the
            // name matches, and it must then hold a bool.
            if (columnName == "Different" && (bool)PropertyObject.GetValue("ShowComparedResult"))
            {
                columnOutput.Add("Converter", GetValueFromStructProperty("Converter", column));
                // The map turns keys 0 and 1 into empty text and key 2 into "X", with an empty
                // Pattern.
                var converterParameterPropertyOutput = new PropertyOutput
                {
                    ["Pattern"] = string.Empty,
                    ["Map"] = new Dictionary<int, object>
                    {
                        [0] = string.Empty,
                        [1] = string.Empty,
                        [2] = "X"
                    }
                };
                columnOutput.Add("ConverterParameter", converterParameterPropertyOutput);
            }
            
            return columnOutput;
        }
    }
}
