/*
 * Intercepts any property whose last name segment is one of the legacy condition names. Its
 * "Value" is written to the renamed member of the parent struct and Ignore is returned. Any other
 * property goes to the base converter unchanged.
 */
namespace Domain.Core.Common.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PropertySystem;
    using VersionMigration._3_4;

    /// <summary>
    /// Provides the legacy conversion to MigrationScreenModelSchema. The old property StateCondition contained an array
    /// of StateCondition with the properties
    ///     LhsOperator and RhsOperator
    ///     LhsValue and RhsValue
    /// will be changed to
    ///     LeftOperator and RightOperator
    ///     LeftValue and RightValue
    /// </summary>
    internal class NStateLampConverter : ObjectCompatibleBaseConverter
    {
        /// <summary>
        /// The comparer ignores case, so "lhsvalue" and "LHSVALUE" map to "LeftValue" too.
        /// </summary>
        private static readonly Dictionary<string, string> StateConditionsOldNameNewName =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "LhsOperator", "LeftOperator" },
                    { "RhsOperator", "RightOperator" },
                    { "LhsValue", "LeftValue" },
                    { "RhsValue", "RightValue" },
                };

        public NStateLampConverter(
            MigrationContext migrationContext,
            ScreenModelSchemaConverter screenModelSchemaConverter)
            : base(migrationContext, screenModelSchemaConverter)
        {
        }

        /// <inheritdoc/>
        public override SetValueResult TrySetPropertyValue(
            PropertyObject propertyObject,
            string fullName,
            IDictionary<string, object> value)
        {
            var fullNameParts = fullName.Split('.');
            if (!StateConditionsOldNameNewName.TryGetValue(fullNameParts.Last(), out var newName))
            {
                return base.TrySetPropertyValue(propertyObject, fullName, value);
            }

            // The parent path is rebuilt from every part but the last, so for
            // "Conditions.Item.RhsOperator" the struct at the "Conditions" and "Item" path
            // receives "RightOperator".
            var parentFullPath = fullNameParts.CombinePropertyNames(0, fullNameParts.Length - 1);
            // If the parent is not a struct or the entry has no "Value", nothing is written.
            // Ignore is still returned, so the old-named property is dropped.
            if (propertyObject.GetProperty(parentFullPath) is IStructProperty stateCondition
                && value.TryGetValue("Value", out var propertyValue))
            {
                stateCondition.SetValue(newName, propertyValue);
            }

            return SetValueResult.Ignore;
        }
    }
}
