/*
 * Migrates a picture display's DataFolderInPC. A stored folder that does not exist, when AppName
 * and DisplayAppVersion are both configured, is rebuilt segment by segment with the application
 * segment replaced by "<AppName> <DisplayAppVersion>". The rebuilt path is used only if that
 * folder exists. The resulting string is registered as a value resource, that result is set on the
 * property, and every other property goes to the base converter.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.Widgets;

namespace Domain.Core.Common.Compatibility
{
    class PictureDisplayConverter : ObjectCompatibleBaseConverter
    {
        public PictureDisplayConverter(VersionMigration._3_4.MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter) : base(migrationContext, screenModelSchemaConverter)
        {
        }
        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (fullName == nameof(PictureDisplay.DataFolderInPC))
            {
                var property = (SingleValueProperty) propertyObject.GetProperty(fullName);
                if (!value.TryGetValue(Constants.Value, out var objValue))
                {
                    return SetValueResult.Ignore;
                }

                // A null Value stays null and skips the path rewrite.
                var folderPath = ( objValue == null ) ? ( ( string ) null ) : objValue.ToString();

                // If an old application folder path is kept that no longer exists, change it to the current application folder path
                if (!string.IsNullOrEmpty(folderPath) && !Directory.Exists(folderPath) && ConfigurationManager.AppSettings.AllKeys.Contains("AppName")
                    && ConfigurationManager.AppSettings.AllKeys.Contains("DisplayAppVersion"))
                {
                    var displayVersion = ConfigurationManager.AppSettings["DisplayAppVersion"];
                    var applicationName = ConfigurationManager.AppSettings["AppName"];
                    if (!string.IsNullOrEmpty(applicationName) && !string.IsNullOrEmpty(displayVersion))
                    {
                        // Example: AppName "App", version "5" and path "C:\Data\App 4\Pics" give
                        // "C:\Data\App 5\Pics\". Every segment gets a trailing backslash, and a
                        // segment that equals the app name exactly is kept, because it must be
                        // longer.
                        var newDataFolder = string.Empty;
                        var applicationFullName = applicationName + " " + displayVersion;
                        folderPath.Split('\\').ForEach(s =>
                        {
                            if (s.StartsWith(applicationName, StringComparison.Ordinal) && s.Length > applicationName.Length)
                            {
                                s = applicationFullName;
                            }

                            newDataFolder += s + "\\";
                        });

                        // If the rebuilt folder does not exist either, the original path is kept.
                        if (Directory.Exists(newDataFolder))
                        {
                            objValue = newDataFolder;
                        }
                    }
                }

                ((IPropertyInternal) property)?.SetValueInternal(MigrationContext.ResourceProviderService.AddResource(new ResourceValue(PrimitiveValueConverter.ConvertToString(objValue), null, ResourceType.Value)));
                // The value was set directly, so the caller is told to ignore it.
                return SetValueResult.Ignore;
            }

            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }
    }
}
