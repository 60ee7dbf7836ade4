/*
 * Rewrites a project's cached screen files for a new resource format. PerformMigrationAsync first
 * converts Resources.dat, re-keying its entries, writing the result back and keeping it in memory.
 * It then loads the shared ScreensFolder.dat once. For each *Screen.dat found under the cache
 * path, it deserializes the screen and attaches that folder to master screens. It then rewrites
 * the screen's resource values and trend data-scale numbering depth first, resets the dimensions
 * of a root grid layout, and serializes the screen over the same file. The in-memory dictionary
 * from the first step is what every later resource lookup searches, so the conversion must finish
 * before the screen loop starts.
 */
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Migrates the resource file data from the cache to non-hashed values and the new object dat format.
    /// </summary>
    internal class ScreenMigration_To_3_4_100_0 : IMigrationItem
    {
        #region Fields

        /// <summary>
        /// Supplies the cache path and the service provider; it cannot be null once the constructor
        /// has returned.
        /// </summary>
        private readonly IMigrationDependency _migrationDependency;
        /// <summary>
        /// Resolved once in the constructor and reused for every read and write of the .dat files.
        /// </summary>
        private readonly IPropertyObjectSerializer _propertyObjectSerializer;

        /// <summary>
        /// The name of the file containing the resources migration file name.
        /// </summary>
        private const string ResourcesFileName = "Resources.dat";

        /// <summary>
        /// The file that is migrated.
        /// </summary>
        private const string ScreenFileName = "*Screen.dat";

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="ScreenMigration_To_3_4_100_0"/> class. 
        /// </summary>
        /// <param name="migrationDependency">Constructor dependencies required to perform the migration.</param>
        public ScreenMigration_To_3_4_100_0(IMigrationDependency migrationDependency)
        {
            // Fails fast on a null dependency, because the next line dereferences it.
            _migrationDependency = migrationDependency ?? throw new ArgumentNullException(nameof(migrationDependency));
            _propertyObjectSerializer = _migrationDependency.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>();
        }

        #endregion Constructor

        #region Properties

        /// <inheritdoc/>
        public ObjectType ObjectType => ObjectType.Screen;
        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public async Task PerformMigrationAsync()
        {
            // Must run first, because it returns the dictionary that UpdateResourceValue searches
            // for every screen. When Resources.dat is missing or empty the dictionary is empty, so
            // every resource lookup yields null.
            MultiValueDictionary<string, ResourceValue> resourceDictionary = ConvertAndLoadResourceFileData();
            // The pattern matches any file name ending in Screen.dat, at every folder depth below
            // the cache path.
            string[] screenFiles = Directory.GetFiles(_migrationDependency.CurrentProjectCachePath, ScreenFileName, SearchOption.AllDirectories);

            var rootScreenFolderDatPath = Path.Combine(_migrationDependency.CurrentProjectCachePath, "ScreensFolder.dat");
            // Deserialized a single time; the same instance is given to every master screen in the
            // loop.
            var rootScreenFolder = await _propertyObjectSerializer.DeserializeAsync<PropertyObject>(rootScreenFolderDatPath).ConfigureAwait(false);
            foreach (string screenFile in screenFiles)
            {
                var propertyObject = await _propertyObjectSerializer.DeserializeAsync<PropertyObject>(screenFile).ConfigureAwait(false);
                // Only MasterScreen instances receive the folder; other objects continue through
                // the loop without it.
                if (propertyObject is MasterScreen screen)
                {
                    screen.RootScreensFolder = rootScreenFolder;
                }
                UpdatePropertyObjectValue(propertyObject, resourceDictionary);
                UpdateRootLayoutGridDimensionProperties(propertyObject);
                // Overwrites the file it was read from, so each screen is saved before the next
                // one is loaded.
                await _propertyObjectSerializer.SerializeAsync(screenFile, propertyObject).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the layoutGrid dimension 'resizable' to false.
        /// And resets the width and height properties.
        /// </summary>
        private static void UpdateRootLayoutGridDimensionProperties(PropertyObject propertyObject)
        {
            // Only the first child is treated as the layout root; later children are never
            // examined.
            PropertyObject rootNode = propertyObject.Children.FirstOrDefault();
            // Applies only when the outer object is a Screen and its first child has the Grid
            // subtype; anything else is left unchanged.
            if (rootNode == null || rootNode.SubType != Constants.Grid || propertyObject.Type != ObjectType.Screen)
            {
                return;
            }
            // A missing Height or Width property is skipped by the null-conditional call.
            rootNode.GetProperty("Height")?.ResetValue();
            rootNode.GetProperty("Width")?.ResetValue();
            if (rootNode is GraphicObject graphicObject)
            {
                graphicObject.IsResizable = false;
            }
        }

        /// <summary>
        /// Walks the tree depth first, children before their parent, so every nested object gets
        /// the trend renumbering and the resource rewrite.
        /// </summary>
        private static void UpdatePropertyObjectValue(PropertyObject propertyObject, MultiValueDictionary<string, ResourceValue> resourceDictionary)
        {
            foreach (var childObj in propertyObject.Children)
            {
                UpdatePropertyObjectValue(childObj, resourceDictionary);
            }

            // Only trend graph and block trend graphic objects have their DataScalesDivide list
            // renumbered.
            if (propertyObject.Type == ObjectType.GraphicObject && propertyObject.SubType is Constants.TrendGraph or Constants.BlockTrend)
            {
                UpdateDataScalesDivideDataSourceProperty(propertyObject);
            }
            UpdateResourceValue(propertyObject, resourceDictionary);
        }

        private static void UpdateResourceValue(PropertyObject propertyObject, MultiValueDictionary<string, ResourceValue> resourceDictionary)
        {

            // Only properties whose current value is a ResourceValue are changed, and they are
            // changed in place on the object.
            foreach (IProperty property in propertyObject.EnumerateAllProperties())
            {
                if (property.GetValue() is ResourceValue resourceValue)
                {
                    // DisplayValue must be set before the lookup, because GetHashKeyValue matches
                    // against the DisplayValue it stores. Value is then replaced by the matching
                    // dictionary key, or by null when no entry matches.
                    resourceValue.DisplayValue = resourceValue.Value?.ToString();
                    resourceValue.Value = GetHashKeyValue(resourceValue.DisplayValue, resourceDictionary);
                }
            }
        }

        private static void UpdateDataScalesDivideDataSourceProperty(PropertyObject propertyObject)
        {
            // A missing property, or one that is not a list, leaves the object unchanged.
            if (propertyObject.GetProperty("DataScalesDivide") is not IListProperty propertyList)
            {
                return;
            }

            // Renumbers DataSource to each struct item's 1-based position. For example, items
            // holding 0, 0, 5 become 1, 2, 3; items already in sequence are not written.
            int index = 0;
            // Entries that are not struct properties are filtered out and do not advance the
            // counter.
            foreach (var item in propertyList.OfType<IStructProperty>())
            {
                // The pre-increment runs before the comparison, so the first item is compared with
                // 1.
                if (item.GetValueOrDefault<int>("DataSource") != ++index)
                {
                    item.SetValue("DataSource", index);
                }
            }
        }

        private static string GetHashKeyValue(string filePath, MultiValueDictionary<string, ResourceValue> resourceDictionary)
        {
            // Returns the first key, in enumeration order, whose value list holds a ResourceValue
            // with a DisplayValue equal to filePath under ordinal, case-sensitive comparison. It
            // returns null when the dictionary is null or nothing matches.
            return resourceDictionary == null ? null : resourceDictionary.Where(resource => resource.Value.Any(resourceValue => resourceValue.DisplayValue.Equals(filePath, StringComparison.Ordinal)))
                                            .Select(resource => resource.Key)
                                            .FirstOrDefault();
        }

        /// <summary>
        /// Converts the resource value hashed to non-hashed version.
        /// </summary>
        private MultiValueDictionary<string, ResourceValue> ConvertAndLoadResourceFileData()
        {
            var nonHashedResourceDictionary = new MultiValueDictionary<string, ResourceValue>();
            // Resources.dat is expected directly in the cache path, not in a subfolder.
            string filePath = Path.Combine(_migrationDependency.CurrentProjectCachePath, ResourcesFileName);
            // With no file there is nothing to convert: an empty dictionary is returned and no
            // file is written.
            if (!File.Exists(filePath))
            {
                return nonHashedResourceDictionary;
            }

            JsonSerializer serializer = JsonSerializer.Create();
            using (StreamReader input = File.OpenText(filePath))
            {
                // The file is read as a plain key-to-list map with default Json.NET settings.
                var hashedResourceDictionary = (Dictionary<string, List<ResourceValue>>)serializer.Deserialize(input, typeof(Dictionary<string, List<ResourceValue>>));
                // Null or empty content also returns an empty dictionary without rewriting the
                // file; the using block still disposes the reader.
                if (hashedResourceDictionary == null || hashedResourceDictionary.Count == 0)
                {
                    return nonHashedResourceDictionary;
                }

                foreach (var keyValuePair in hashedResourceDictionary)
                {
                    // filePathValue starts as the original key and is shared by every entry built
                    // for that key.
                    var filePathValue = keyValuePair.Key;
                    var nonHashedResourceList = new List<ResourceValue>(keyValuePair.Value.Count);
                    foreach (var resource in keyValuePair.Value)
                    {
                        // A SystemSound entry replaces filePathValue with its own value as a
                        // string. The replacement carries over to the entries after it in the same
                        // list and to the key the whole list is stored under. For example, key K
                        // with a non-sound entry followed by SystemSound "beep" builds the first
                        // entry with K and the second with "beep", and stores both under "beep".
                        if (resource.Type == ResourceType.SystemSound)
                        {
                            filePathValue = resource.Value?.ToString();
                        }
                        // Each entry is rebuilt from the old value as a string, the current
                        // filePathValue and the unchanged type.
                        nonHashedResourceList.Add(new ResourceValue(resource.Value?.ToString(), filePathValue, resource.Type));
                    }
                    nonHashedResourceDictionary.AddRange(filePathValue, nonHashedResourceList);
                }
            }
            // Writing starts only after the reader's using block has closed the file. StreamWriter
            // then truncates Resources.dat and fills it with the re-keyed map.
            using (var sw = new StreamWriter(filePath))
            using (var writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, nonHashedResourceDictionary);
            }
            return nonHashedResourceDictionary;
        }

        #endregion Methods
    }
}
