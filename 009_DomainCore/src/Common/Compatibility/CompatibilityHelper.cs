/*
 * Converts legacy resource entries, held as nested string-keyed dictionaries, into resources
 * registered with an IResourceProviderService, and offers small helpers used during migration.
 * TryConvertToResource checks the entry's shape, then hands images to UpdateImageType and fonts to
 * UpdateFontType. Each reads its fields from the nested "Source" dictionary and rewrites the inner
 * value dictionary in place. The other helpers check for a table in a legacy SQLite database,
 * strip extensions or characters from names, and set the export target for some legacy target
 * series.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Domain.Core.Common.Compatibility.VersionMigration;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Bellero.Shared.Extensions;
using Domain.Core.Internals;
namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// CompatibilityHelper class.
    /// </summary>
    internal static class CompatibilityHelper
    {
        /// <summary>The invalid character reg ex</summary>
        private static readonly Regex InvalidCharRegEx = new Regex("[\\:*?<>|!@#%^() -./&{},;]", RegexOptions.Compiled);

        public static void LogError(Exception exception)
        {
        }

        /// <summary>
        /// Returns true only when exactly one sqlite_master entry has this name, compared
        /// case-insensitively. sqlite_master also lists indexes, views and triggers, so an object
        /// of any of these kinds with that name counts.
        /// </summary>
        public static bool TableExists(ILegacyDbMigrator dbMigrator, string tableName)
        {
            if (dbMigrator == null)
            {
                throw new ArgumentNullException(nameof(dbMigrator));
            }

            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }
            // The name is placed inside a quoted SQL literal, so single quotes are doubled after
            // the legacy injection check; O'Neil becomes O''Neil.
            SqlHelper.CheckForSqlInjectionLegacy(tableName);
            var escapedTableName = tableName.Replace("'", "''");
            var query = FormattableString.Invariant($"SELECT COUNT(*) FROM sqlite_master WHERE name = '{escapedTableName}' COLLATE NOCASE");
            return dbMigrator.ExecuteScalar<long>(query) == 1;
        }

        /// <summary>
        /// Removes the directory and every extension by looping until no extension is left.
        /// Example: C:\p\a.tar.gz gives a.tar (.gz), then a (.tar), then a (empty), so the result
        /// is a.
        /// </summary>
        public static string GetFileNameWithoutMultipleExtension(string path)
        {
            string extension;
            string filePath = System.IO.Path.GetFullPath(path);
            do
            {
                extension = System.IO.Path.GetExtension(filePath);
                filePath = System.IO.Path.GetFileNameWithoutExtension(filePath)!;
            } while (extension.Length > 0);

            return filePath;
        }

        /// <summary>
        /// Try to convert to resource.
        /// </summary>
        /// <param name="resourceProviderService">IResourceProviderService</param>
        /// <param name="projectDir">projectDir</param>
        /// <param name="resourceDataDictionary">resourceDataDictionary</param>
        /// <returns>bool value</returns>
        public static bool TryConvertToResource(IResourceProviderService resourceProviderService, string projectDir, IDictionary<string, object> resourceDataDictionary)
        {
            // The entry's Value must be a concrete Dictionary<string, object> with Type equal to
            // Resource and a ResourceType key. If any part is missing, the method returns false
            // and nothing is modified.
            if (!resourceDataDictionary.TryGetValue(Constants.Value, out var innerValue))
            {
                return false;
            }

            if (!(innerValue is Dictionary<string, object> innerValueDictionary && innerValueDictionary.TryGetValue(Constants.Type, out var resourceType) && resourceType.ToString() == Constants.Resource))
            {
                return false;
            }

            if (!innerValueDictionary.TryGetValue(Constants.ResourceType, out var innerResourceType))
            {
                return false;
            }

            var type = innerResourceType.ToString();
            // Only Image and FontType are converted; any other resource type returns false.
            switch (type)
            {
                case "Image":
                    return UpdateImageType(resourceProviderService, projectDir, resourceDataDictionary, innerValueDictionary);

                case "FontType":
                    return UpdateFontType(resourceProviderService, innerValueDictionary);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Method to handle image type of resource
        /// </summary>
        /// <param name="resourceProviderService">IResourceProviderService</param>
        /// <param name="projectDir">Project's working directory</param>
        /// <param name="resourceDataDictionary">Resource Data of current context value</param>
        /// <param name="innerValueDictionary">Data of current context value</param>
        /// <returns>True, if resource got updated properly</returns>
        private static bool UpdateImageType(IResourceProviderService resourceProviderService, string projectDir, IDictionary<string, object> resourceDataDictionary, IDictionary<string, object> innerValueDictionary)
        {
            // to handle Default Clip art types
            var (imagePath, imageResourceId) = GetImagePathInfo(innerValueDictionary);

            // Clip art has a Path but no ResourceID and carries an IsClipArt key in Source. Its
            // inner dictionary becomes just DisplayValue = path, and the path is registered as
            // both file and name without checking that the file exists.
            if (imageResourceId == null && innerValueDictionary.TryGetValue(Constants.Source, out var source) &&
                source is Dictionary<string, object> sourceDictionary && sourceDictionary.ContainsKey("IsClipArt"))
            {
                 innerValueDictionary.Clear();
                innerValueDictionary.Add(Constants.DisplayValue, imagePath);
                resourceProviderService.AddFile(imagePath, imagePath);

                return true;
            }

            // Outside the clip art case, both Path and ResourceID are required.
            if (imagePath == null || imageResourceId == null)
            {
                return false;
            }

            // The inner dictionary is rebuilt with DisplayValue and Value. If the file cannot be
            // registered, Value is null and the path is also copied to the outer entry's
            // DisplayValue.
            innerValueDictionary.Clear();
            innerValueDictionary.Add(Constants.DisplayValue, imagePath);
            var resourceValue = UpdateImageResourceInfo(resourceProviderService, projectDir, imageResourceId, imagePath);
            innerValueDictionary.Add(Constants.Value, resourceValue?.Value);

            bool res = resourceValue != null;
            if (!res)
            {
                resourceDataDictionary[Constants.DisplayValue] = imagePath;
            }

            return res;
        }

        /// <summary>
        /// The inner dictionary is cleared before validation, so a false return leaves it empty.
        /// Example: FontType "3" yields Type 2, Value and DisplayValue set to the converted 3, and
        /// AddFont(3).
        /// </summary>
        private static bool UpdateFontType(IResourceProviderService resourceProviderService, IDictionary<string, object> innerValueDictionary)
        {
            var (fontType, fontTypeIndex) = GetFontTypeInfo(innerValueDictionary);
            innerValueDictionary.Clear();

            if (fontType == null || fontTypeIndex == null)
            {
                return false;
            }

            // A FontType that does not parse as an integer returns false.
            if (!fontTypeIndex.TryParseToInt32(out var fontTypeResourceId))
            {
                return false;
            }

            string displayValue = PrimitiveValueConverter.ConvertToString(fontTypeResourceId);
            innerValueDictionary.Add(Constants.Type, 2);
            innerValueDictionary.Add(Constants.Value, displayValue);
            innerValueDictionary.Add(Constants.DisplayValue, displayValue);
            resourceProviderService.AddFont(fontTypeResourceId);
            return true;
        }

        /// <summary>
        /// Each value is null when Source is missing, is not a concrete Dictionary&lt;string,
        /// object&gt;, or lacks that key.
        /// </summary>
        private static (string fontType, string fontTypeIndex) GetFontTypeInfo(IDictionary<string, object> sourceDictionary)
        {
            string resourceType = null;
            string resourceId = null;
            if (sourceDictionary.TryGetValue("Source", out var source) && source is Dictionary<string, object> sourceDict)
            {
                sourceDict.TryGetValue("Type", out var imageResourceType);
                sourceDict.TryGetValue("FontType", out var imageResourceId);
                resourceType = imageResourceType?.ToString();
                resourceId = imageResourceId?.ToString();
            }

            return (resourceType, resourceId);
        }

        /// <summary>
        /// Clip art entries give a path with a null id.
        /// </summary>
        private static (string imagePath, string resourceId) GetImagePathInfo(IDictionary<string, object> sourceDictionary)
        {
            string imagePath = null;
            string resourceID = null;
            if (sourceDictionary.TryGetValue("Source", out var source) && source is Dictionary<string, object> sourceDictionary1)
            {
                ////clip art do not have resourceId
                sourceDictionary1.TryGetValue("Path", out var clipartFilePath);
                sourceDictionary1.TryGetValue("ResourceID", out var resourceId);
                imagePath = clipartFilePath?.ToString();
                resourceID = resourceId?.ToString();
            }

            return (imagePath, resourceID);
        }

        /// <summary>
        /// If the project's Resource folder exists, the first file named id.* is used, for example
        /// 17.png for id 17, and the stored path is never tried. The stored path is used only when
        /// the folder is absent. If no existing file is found, the method returns null.
        /// </summary>
        private static ResourceValue UpdateImageResourceInfo(IResourceProviderService resourceProviderService, string projectWorkingDir, string resourceId, string imagePath)
        {
            var resourceDir = Path.Combine(projectWorkingDir ?? string.Empty, Constants.ResourceFolder);
            string imageFilePath = string.Empty;
            if (Directory.Exists(resourceDir))
            {
                imageFilePath = Directory.EnumerateFiles(resourceDir, $"{resourceId.ToString()}.*").FirstOrDefault();
            }
            else if (new FileInfo(imagePath).Exists)
            {
                imageFilePath = imagePath;
            }

            if (string.IsNullOrEmpty(imageFilePath) || !File.Exists(imageFilePath))
            {
                return null;
            }

            ResourceValue resourceValue = resourceProviderService.AddFile(imageFilePath, imagePath);
            return resourceValue;
        }

        /// <summary>
        /// Null or empty names are returned unchanged. The " -." in the character class is a range
        /// from space to period, so quotes, '$', '+' and ',' are also removed. Example: Tank #1.png
        /// becomes Tank1png.
        /// </summary>
        public static string RemoveInvalidCharacters(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return InvalidCharRegEx.Replace(name, string.Empty);
            }

            return name;
        }

        /// <summary>
        /// Method to update export write data to value for legacy projects
        /// </summary>
        /// <param name="afterLoadContext"></param>
        /// <param name="propertyObject"></param>
        internal static void UpdateExportWriteDataToForLegacy(LegacyMigrationContext afterLoadContext, PropertyObject propertyObject)
        {
            // Only the HMIST6 and ST6000 target series set ExportData.WriteDataTo to 2. A missing
            // target series or any other value leaves the object unchanged.
            var targetSeries = afterLoadContext.GetAfterLoadLegacyItemValue(ObjectType.AppPropertySettings, Constants.TargetSeries);
            if (targetSeries != null)
            {
                if (targetSeries.ToString() == Constants.TargetHmist6 || targetSeries.ToString() == Constants.TargetSt6000)
                {
                    propertyObject.SetValue(Constants.ExportData + "." + Constants.WriteDataTo, 2);
                }
            }
        }
    }
}
