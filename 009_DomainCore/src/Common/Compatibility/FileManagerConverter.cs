/*
 * Adapts legacy file manager properties during migration. "FileSort.Column" is parsed
 * case-insensitively as a FileManagerColumns name and stored as its integer. "Columns" is rebuilt
 * from the legacy "Sort" index list: each index is mapped to the default Name of the child at that
 * position in the FileManager property definition. The names are joined into "$AvailableColumns",
 * the list is refilled with one entry per used column, and the schema converter helpers copy full
 * names and struct values. Both handled names return Ignore instead of deferring to the base
 * converter; all other names go to the base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Domain.Core.CodeGeneration;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    using System.Linq;
    using VersionMigration._3_4;

    internal class FileManagerConverter : ObjectCompatibleBaseConverter
    {
        public FileManagerConverter(MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter)
            : base(migrationContext, screenModelSchemaConverter)
        {
        }

        /// <inheritdoc/>
        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (fullName == "FileSort.Column")
            {
                if (!value.TryGetValue(Constants.Value, out var columnProperty))
                {
                    return SetValueResult.Ignore;
                }

                // If parsing fails, the out value is the enum's default, so the column is stored
                // as 0.
                Enum.TryParse(columnProperty.ToString(), true, out FileManagerColumns fileManagerColumn);
                propertyObject.SetValue(fullName, (int)fileManagerColumn);
                return SetValueResult.Ignore;
            }

            if (fullName != "Columns")
            {
                return base.TrySetPropertyValue(propertyObject, fullName, value);
            }

            if (!value.TryGetValue(Constants.Value, out List<object> columnsFullNames))
            {
                return SetValueResult.Ignore;
            }

            var fileManagerDefinition = MigrationContext.ServiceDependencies.ServiceProvider
                .GetService<IPropertyDefinitionStore>().GetPropertyDefinition(ObjectType.Property, "FileManager", fullName);
            // Maps each definition child's position to its Name, for example 0 to the first
            // child's default Name.
            var columns = fileManagerDefinition.Children.Select((v, i) => new { ColumnName = v.Children["Name"].DefaultValue.ToString(), index = i })
                .ToDictionary(x => x.index, x => x.ColumnName);

            if (!value.TryGetValue("Sort", out List<object> columnSort))
            {
                return SetValueResult.Ignore;
            }

            // Each Sort entry must be a valid child position. Sort [2, 0] yields the names of the
            // third and first children, in that order.
            var usedColumns = columnSort.ConvertAll(x => Convert.ToInt16(x, CultureInfo.InvariantCulture))
                .Select(x => columns[x]).ToList();
            (propertyObject.GetProperty("$AvailableColumns") as IPropertyInternal)?.SetValueInternal(string.Join(",", usedColumns));

            var fileManagerColumns = (IListProperty)propertyObject.GetProperty(fullName);
            // The list is cleared first so that Add leaves exactly usedColumns.Count entries,
            // matching the order of usedColumns.
            fileManagerColumns.RemoveRange(0, fileManagerColumns.Count);
            fileManagerColumns.Add(usedColumns.Count, PropertyCopyOption.CopyName);

            ScreenModelSchemaConverter.UpdateColumnFullNames(fileManagerColumns, columnsFullNames);
            ScreenModelSchemaConverter.UpdateStructProperty(propertyObject, columnsFullNames, fileManagerColumns, usedColumns);
            return SetValueResult.Ignore;
        }
    }
}
