/*
 * Clamps the legacy web browser "Thickness" value into the range 1 to 9 before handing it to the
 * base converter. All other properties pass through unchanged.
 */
namespace Domain.Core.Common.Compatibility
{
    using System.Collections.Generic;
    using Bellero.Shared.Extensions;
    using PropertySystem;
    using VersionMigration._3_4;

    internal class WebBrowserConverter : ObjectCompatibleBaseConverter
    {
        public WebBrowserConverter(MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter)
            : base(migrationContext, screenModelSchemaConverter)
        {
        }

        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (fullName == "Thickness"
                && value.TryGetValue(Constants.Value, out var tempValue))
            {
                var width = PrimitiveValueConverter.ConvertToString(tempValue).TryParseToInt32OrDefault();
                // Worked values: "0" becomes 1, "12" becomes 9, and "5" keeps the original value
                // object rather than the parsed integer.
                value[Constants.Value] = width <= 0 ? 1 : width > 9 ? 9 : value[Constants.Value];
            }

            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }
    }
}
