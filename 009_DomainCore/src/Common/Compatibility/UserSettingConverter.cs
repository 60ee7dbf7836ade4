/*
 * Converts user-setting properties to the new schema by handling only the SecuritySettings group.
 * Each child's Name and Value are written to the property object under that name, with
 * PasswordComplexity converted to an integer. Every property, handled or not, returns Ignore.
 */
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Class to convert the user setting properties data to new schema.
    /// </summary>
    internal class UserSettingConverter : ConventionalModelSchemaConverter
    {
        private const string SecuritySettings = "SecuritySettings";

        private const string PasswordComplexity = "PasswordComplexity";

        /// <inheritdoc/>
        public UserSettingConverter(MigrationContext migrationContext)
            : base(migrationContext)
        {
        }

        /// <inheritdoc/>
        protected override SetValueResult TrySetPropertyValueOverride(PropertyObject propertyObject, string? fullName, IDictionary<string, object> originalValue)
        {
            if (fullName == SecuritySettings)
            {
                // The casts and indexers expect Value to be a List<object> and each child to carry
                // a string Name and a Value; otherwise they throw. Items that are not dictionaries
                // are skipped.
                var items = (List<object>)originalValue[Constants.Value];
                foreach (var item in items.OfType<Dictionary<string, object>>())
                {
                    var name = (string)item[Constants.Name];
                    var value = item[Constants.Value];
                    // Example: a PasswordComplexity value of "2" or 2L is written as the int 2,
                    // using the invariant culture.
                    propertyObject.SetValue(name, name == PasswordComplexity ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : value);
                }

                return SetValueResult.Ignore;
            }

            return SetValueResult.Ignore;
        }
    }
}
