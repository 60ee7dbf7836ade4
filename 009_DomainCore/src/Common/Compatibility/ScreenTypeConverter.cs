/*
 * Converts the legacy "IconPathInfo" entry of a screen into the "NavigationSwitch.IconPath"
 * property. The entry's nested IconPath source is searched for a path and a resource ID. The image
 * resource helper then turns them into a resource value, falling back to the raw path. The entry
 * is not passed to the base converter, while every other property is.
 */
namespace Domain.Core.Common.Compatibility
{
    using System.Collections.Generic;
    using Bellero.Shared.Extensions;
    using PropertySystem;
    using VersionMigration._3_4;

    internal class ScreenTypeConverter : ObjectCompatibleBaseConverter
    {
        public ScreenTypeConverter(MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter)
            : base(migrationContext, screenModelSchemaConverter)
        {
        }

        public override SetValueResult TrySetPropertyValue(
            PropertyObject propertyObject,
            string fullName,
            IDictionary<string, object> value)
        {
            // The name test ignores case and works on any primitive name value converted to a
            // string.
            if (value.TryGetValue(Constants.Name, out var valueProperty)
                && PrimitiveValueConverter.ConvertToString(valueProperty).Equals("IconPathInfo", System.StringComparison.OrdinalIgnoreCase))
            {
                UpdateNavigationSwitchProperties(propertyObject, value);
                return SetValueResult.Ignore;
            }

            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }

        private void UpdateNavigationSwitchProperties(PropertyObject folder, IDictionary<string, object> dicItem)
        {
            if (dicItem.TryGetValue(Constants.Name, out var nameValue) && nameValue.Equals("IconPathInfo"))
            {
                var (path, resourceId) = GetIconPathValue(dicItem);

                // Only a path is required; the resource ID may be null and is passed on as is.
                if (path != null)
                {
                    var helper = new ScreenCompatibilityHelper(MigrationContext);
                    var iconResource = helper.UpdateImageResourceInfo(resourceId, path);
                    // The helper's result is preferred; when it returns null, the plain path
                    // string is stored instead.
                    folder.SetValue("NavigationSwitch.IconPath", iconResource ?? (object)path);
                }
            }
        }

        /// <summary>
        /// Expects a "Value" list of dictionaries. The first dictionary named "IconPath" whose
        /// "Value" is a dictionary holding a dictionary under "Source" supplies Path and
        /// ResourceID. If no item fits, the result is (null, null), and the caller then sets
        /// nothing.
        /// </summary>
        private static (string, string) GetIconPathValue(IDictionary<string, object> dicItem)
        {
            if (dicItem.TryGetValue("Value", out var iconPathInformationValue)
                && iconPathInformationValue is List<object> iconPathInformationValues)
            {
                foreach (var item in iconPathInformationValues)
                {
                    if (!(item is Dictionary<string, object> dicIconPath) || !dicIconPath.TryGetValue("Name", out var iconPathValue)
                        || !iconPathValue.Equals("IconPath") || !dicIconPath.TryGetValue("Value", out var iconPath))
                    {
                        continue;
                    }

                    if (iconPath is Dictionary<string, object> dicIconSource && dicIconSource.TryGetValue("Source", out var iconSourceValue))
                    {
                        if (iconSourceValue is Dictionary<string, object> dicSource)
                        {
                            // A missing key leaves the out value null, so that tuple element comes
                            // back as null.
                            dicSource.TryGetValue("Path", out var path);
                            dicSource.TryGetValue("ResourceID", out var resourceId);
                            return (path?.ToString(), resourceId?.ToString());
                        }
                    }
                }
            }

            return (null, null);
        }
    }
}
