/*
 * Rewrites the serialized panel files (*.dat) in the project cache's Screens and Contents folders
 * in three passes, run in a fixed order so each pass reads what the previous one saved. The first
 * pass adds a SelectedColor property to certain display and dropdown objects. The second turns a
 * Bool OutOfRange property of NumericDisplay objects into an Enum, and the third changes a
 * VerticalAlignment value of 4 inside TextLayout properties to 128. Every pass deserializes each
 * file into nested dictionaries and lists, walks the GraphicalObjects Children tree recursively
 * and serializes the file back. The recursive walkers of the last two passes report changes
 * through the shared _isModified flag, which the folder loops read to decide whether to save.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Serialization;
using Domain.Core.Serialization;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_2_200_0
{
    [SuppressMessage(
        "StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Internal type just for migration.")]
    internal class ScreenMigrator_To_3_2_200_0 : LegacyMigrationItemBase
    {
        private readonly string _currentProjectCachePath;

        /// <summary>
        /// Object types that receive SelectedColor. List.Contains compares names exactly, so
        /// NumericDisplay matches but numericDisplay does not.
        /// </summary>
        private readonly List<string> supportedObject = new List<string>
                                                        {
                                                            "NumericDisplay", "StringDisplay", "DateTimeDisplay",
                                                            "TimeDisplay",
                                                            "DropdownList", "RecipeDropdownList"
                                                        };

        /// <summary>
        /// Maps each object type whose TextLayout is checked to where that TextLayout lives. A null
        /// value means it sits directly in the object's Properties. An array names the properties
        /// whose Value lists hold their own TextLayout, such as press and release for Switch. For
        /// N-StateLamp the States property holds a list of sub-states, each with its own Value
        /// list.
        /// </summary>
        private readonly IDictionary<string, string[]> _textSupportedDict = new Dictionary<string, string[]>
                                                                            {
                                                                                { "TextBox", null },
                                                                                { "NumericDisplay", null },
                                                                                { "StringDisplay", null },
                                                                                { "DateTimeDisplay", null },
                                                                                { "TimeDisplay", null },
                                                                                { "DropdownList", null },
                                                                                { "RecipeDropdownList", null },
                                                                                { "Switch", new[] { "press", "release" } },
                                                                                { "Lamp", new[] { "on", "off" } },
                                                                                
                                                                                { "ToggleSwitch", new[] { "on", "off" } },
                                                                                { "CheckBox", new[] { "on", "off" } },
                                                                                { "N-StateLamp", new[] { "States" } },
                                                                                { "RadioButton", new[] { "select", "unselect" } },
                                                                            };

        /// <summary>
        /// Set by UpdateOutOfRangeProperty and ValidateAndUpdateVerticalAlignment when they change
        /// a value, and read by the folder loops to decide whether the file is written back.
        /// </summary>
        private bool _isModified;

        public ScreenMigrator_To_3_2_200_0(IMigrationDependency migrationDependency)
            : base(migrationDependency)
        {
            // The cache path is read once here and reused by all three passes.
            this._currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType => ObjectType.Screen;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_SCREEN";

        protected override Task MigrateAsync()
        {
            this.ManageSelectedColor();
            this.ManageOutOfRange();
            this.ManageTextVerticalAlignment();
            return Task.CompletedTask;
        }

        #region Manage SelectedColor

        private void ManageSelectedColor()
        {
            this.ManageSelectedColorInFolder("Screens");
            this.ManageSelectedColorInFolder("Contents");
        }

        private void ManageSelectedColorInFolder(string panelType)
        {
            // A missing folder is not an error; the pass just has nothing to do there.
            var directory = Path.Combine(this._currentProjectCachePath, panelType);
            if (!Directory.Exists(directory))
            {
                return;
            }

            // The filter drops companion binding files with a case-sensitive substring test on the
            // full path that GetFiles returns.
            var panelsFileNames = Directory.GetFiles(directory, "*.dat").Where(f => !f.Contains("binding")).ToArray();
            foreach (var panel in panelsFileNames)
            {
                // This step saves every file that deserializes, even when nothing was added.
                var deserializeDataSourceFile = LegacyPropertyObjectDeserializer.Deserialize(panel)as IDictionary<string, object>;
                if (deserializeDataSourceFile != null 
                    && deserializeDataSourceFile.TryGetValue("GraphicalObjects", out IDictionary<string, object> graphics)
                    && graphics.TryGetValue("Children", out List<object> children))
                {
                    // Changes are made in place on the deserialized dictionaries, so serializing
                    // deserializeDataSourceFile below writes them out.
                    this.AddPropertyToChildren(children);
                }

                // save all modifications
                if (deserializeDataSourceFile != null)
                {
                    Serializer.SerializeToFile(deserializeDataSourceFile, panel);
                }
            }
        }

        /// <summary>
        /// Walks a Children list depth first, adding SelectedColor to each matching object and then
        /// descending into that object's own Children. Every check above the recursion ends in
        /// continue. So nested Children are reached only for dictionary entries that have a Type, a
        /// Properties list and no SelectedColor yet.
        /// </summary>
        private void AddPropertyToChildren(List<object> children)
        {
            foreach (var child in children)
            {
                if (!(child is Dictionary<string, object> objectInfos))
                {
                    continue;
                }

                // get info about Type and Properties
                if (!objectInfos.TryGetValue("Type", out var type) || !objectInfos.TryGetValue("Properties", out var properties))
                {
                    continue;
                }

                // check if we have to ADD PROPERTY 'SelectedColor'
                if (!(properties is List<object> propertyInfos))
                {
                    continue;
                }

                // check if the property 'SelectedColor' exists already
                var objectProperties = propertyInfos.OfType<IDictionary<string, object>>();
                // Matching on the Name text keeps a second run from adding a duplicate
                // SelectedColor entry.
                var valueExists = objectProperties.Any(
                    x => x.TryGetValue("Name", out var value) && value.ToString() == "SelectedColor");
                if (valueExists)
                {
                    continue;
                }

                if (this.ValidateType(type))
                {
                    // The new entry has the same Name, FullName, Type and Value keys as the
                    // existing property entries, with 0 as the stored enum value.
                    var newPropertyInfo = new Dictionary<string, object>
                                          {
                                              { "Name", "SelectedColor" }, { "FullName", "SelectedColor" },
                                              { "Type", "Enum" }, { "Value", 0 }
                                          };
                    propertyInfos.Add(newPropertyInfo);
                }

                if (!objectInfos.TryGetValue("Children", out var valueInfo))
                {
                    continue;
                }

                var tempChildren = valueInfo as List<object>;
                if (tempChildren != null)
                {
                    this.AddPropertyToChildren(tempChildren);
                }
            }
        }

        /// <summary>
        /// Convert.ToString turns a null type into an empty string, which returns false. Any other
        /// type value is compared by its invariant text, so a Type of RecipeDropdownList returns
        /// true and TextBox returns false.
        /// </summary>
        private bool ValidateType(object type)
        {
            var typeString = System.Convert.ToString(type, CultureInfo.InvariantCulture);
            return !string.IsNullOrEmpty(typeString) && this.supportedObject.Contains(typeString);
        }

        #endregion Manage SelectedColor

        #region Manage OutOfRange

        public void ManageOutOfRange()
        {
            this.ManageOutOfRangeInFolder("Screens");
            this.ManageOutOfRangeInFolder("Contents");
        }

        private void ManageOutOfRangeInFolder(string panelType)
        {
            this._isModified = false;
            var directory = Path.Combine(this._currentProjectCachePath, panelType);
            if (!Directory.Exists(directory))
            {
                return;
            }

            var panelFileNames = Directory.GetFiles(directory, "*.dat").Where(f => !f.Contains("binding")).ToArray();
            foreach (var panel in panelFileNames)
            {
                var deserializeDataSourceFile =
                    LegacyPropertyObjectDeserializer.Deserialize(panel) as IDictionary<string, object>;
                if (deserializeDataSourceFile != null
                                                 && deserializeDataSourceFile.TryGetValue(
                                                     "GraphicalObjects", out IDictionary<string, object> graphics)
                                                 && graphics.TryGetValue("Children", out List<object> children))
                {
                    this.UpdateOutOfRangeProperty(children);
                }

                // save all modifications
                if (this._isModified && deserializeDataSourceFile != null)
                {
                    Serializer.SerializeToFile(deserializeDataSourceFile, panel);
                }
            }
        }

        /// <summary>
        /// Only NumericDisplay objects with a Properties list are examined. Because the filters
        /// continue before the recursion, the nested Children of any other object type are not
        /// visited. An OutOfRange entry of Type Bool becomes Type Enum with Value 1, whatever its
        /// old value was. An entry already of Type Enum is left alone, so a second run changes
        /// nothing.
        /// </summary>
        private void UpdateOutOfRangeProperty(IEnumerable<object> children)
        {
            foreach (var child in children)
            {
                if (!(child is Dictionary<string, object> objectInfos))
                {
                    continue;
                }

                // get info about Type and Properties
                if (!objectInfos.TryGetValue("Type", out var type)
                    || type.ToString() != "NumericDisplay"
                    || !objectInfos.TryGetValue("Properties", out var properties))
                {
                    continue;
                }

                if (!(properties is List<object> propertyInfos))
                {
                    continue;
                }

                // check if the property 'OutOfRange' exists and has different type
                var objectProperty =
                    propertyInfos.FirstOrDefault(x => (x as Dictionary<string, object>)?["Name"].ToString() == "OutOfRange")
                        as Dictionary<string, object>;
                if (objectProperty != null && objectProperty["Type"].ToString() == "Bool")
                {
                    objectProperty["Type"] = "Enum";
                    objectProperty["Value"] = 1;
                    this._isModified = true;
                }

                // try to process the children
                if (!objectInfos.TryGetValue("Children", out var valueInfo))
                {
                    continue;
                }

                if (valueInfo is List<object> tempChildren)
                {
                    this.UpdateOutOfRangeProperty(tempChildren);
                }
            }
        }

        #endregion Manage OutOfRange

        #region Text Vertical Alignment

        /// <summary>
        /// _isModified is cleared here and again after each file in MigrateScreen, so one file's
        /// change does not cause the next file to be saved.
        /// </summary>
        public void ManageTextVerticalAlignment()
        {
            this._isModified = false;
            this.MigrateScreen("Screens");
            this.MigrateScreen("Contents");
        }

        private void MigrateScreen(string panelType)
        {
            var directory = Path.Combine(this._currentProjectCachePath, panelType);
            if (!Directory.Exists(directory))
            {
                return;
            }

            var screenFileNames = Directory.GetFiles(directory, "*.dat").Where(f => !f.Contains("binding")).ToArray();
            foreach (var screen in screenFileNames)
            {
                var deserializeDataSourceFile =
                    LegacyPropertyObjectDeserializer.Deserialize(screen) as IDictionary<string, object>;
                // Files without GraphicalObjects or a non-null Children list are skipped and not
                // saved.
                if (!(deserializeDataSourceFile != null
                      && deserializeDataSourceFile.TryGetValue(
                          "GraphicalObjects", out IDictionary<string, object> graphics)
                      && graphics.TryGetValue("Children", out List<object> children) && children != null))
                {
                    continue;
                }

                this.CheckEachChildAndFetchTextLayoutElements(children);

                // save all modifications
                if (this._isModified)
                {
                    Serializer.SerializeToFile(deserializeDataSourceFile, screen);
                }

                this._isModified = false;
            }
        }

        /// <summary>
        /// The first loop recurses into the Children list of every dictionary child before the
        /// second loop handles this level, so the innermost objects are updated first. For example,
        /// a group holding a Switch has the Switch's press and release layouts checked before the
        /// group's own type is looked up.
        /// </summary>
        private void CheckEachChildAndFetchTextLayoutElements(IReadOnlyCollection<object> children)
        {
            // First check for children of parent object type
            foreach (var childObject in children)
            {
                if (childObject is IDictionary<string, object> objectInfos
                    && objectInfos.ContainsKey("Children"))
                {
                    var tempChildren = objectInfos["Children"] as List<object>;
                    this.CheckEachChildAndFetchTextLayoutElements(tempChildren);
                }
            }

            // Start processing the complex object type
            foreach (IDictionary<string, object> objectInfo in children)
            {
                // Only objects whose Type is a key of _textSupportedDict and that have a
                // Properties list go on.
                if (!(objectInfo.TryGetValue("Type", out string objectType)
                      && this._textSupportedDict.ContainsKey(objectType)
                      && objectInfo.TryGetValue("Properties", out List<object> properties)))
                {
                    continue;
                }

                // Some complex objects do not contain 'Name' / 'Properties'
                if (string.IsNullOrEmpty(GetPropertyNameValue(objectInfo)))
                {
                    continue;
                }

                // Fetch TextLayout based on the type of object and process the vertical alignment check
                if (this._textSupportedDict[objectType] == null)
                {
                    // A null entry in _textSupportedDict means the TextLayout is one of the
                    // object's own properties, as it is for NumericDisplay.
                    this.ValidateAndUpdateVerticalAlignment(properties);
                }
                else
                {
                    this.CheckComplexObjectType(objectType, properties);
                }
            }
        }

        /// <summary>
        /// Looks up the property names listed for the type, then checks the TextLayout in each
        /// returned Value list. For a Lamp that means the on and off lists. For N-StateLamp the
        /// single States list is itself a list of sub-states, and the TextLayout is searched in
        /// each sub-state's Value list.
        /// </summary>
        private void CheckComplexObjectType(string objectType, List<object> properties)
        {
            foreach (var textLayoutInfo in this.GeEachLevelProperties(this._textSupportedDict[objectType], properties))
            {
                if (objectType == "N-StateLamp")
                {
                    // In case of N-StateLamp sub-state name with value; for each sub-state, we may need to process the state
                    foreach (var state in textLayoutInfo.Select(state => state as IDictionary<string, object>))
                    {
                        if (state.TryGetValue("Value", out List<object> textLayout))
                        {
                            this.ValidateAndUpdateVerticalAlignment(textLayout);
                        }
                    }
                }
                else
                {
                    this.ValidateAndUpdateVerticalAlignment(textLayoutInfo);
                }
            }
        }

        /// <summary>
        /// Collects, in the order of stateNames, the Value list of the first property whose Name
        /// equals the state name ignoring case, so Press matches press. A state with no such
        /// property, or whose Value is not a list, adds nothing, so the result can be shorter than
        /// stateNames or empty.
        /// </summary>
        private IEnumerable<List<object>> GeEachLevelProperties(
            string[] stateNames, List<object> properties)
        {
            var textLayoutInfoList = new List<List<object>>();
            foreach (var stateName in stateNames)
            {
                var complexPropertyInfo =
                    properties.OfType<IDictionary<string, object>>().FirstOrDefault(property
                        => string.Compare(GetPropertyNameValue(property), stateName,
                            System.StringComparison.OrdinalIgnoreCase) == 0);
                if (complexPropertyInfo != null && complexPropertyInfo.TryGetValue("Value", out List<object> textLayout))
                {
                    textLayoutInfoList.Add(textLayout);
                }
            }

            return textLayoutInfoList;
        }

        /// <summary>
        /// Finds the property named TextLayout, takes its Value list of attributes and looks for
        /// the VerticalAlignment attribute. Only a value that converts to the integer 4 is replaced
        /// with 128 and sets _isModified. Any other value is kept, including 128 left by an earlier
        /// run, so the step can run again without further change.
        /// </summary>
        private void ValidateAndUpdateVerticalAlignment(IEnumerable<object> properties)
        {
            // If 'TextLayout' exists; we have to process the vertical alignment check
            var textLayoutInfo =
                properties.OfType<IDictionary<string, object>>().FirstOrDefault(
                    property => GetPropertyNameValue(property) == "TextLayout") as Dictionary<string, object>;
            if (textLayoutInfo == null)
            {
                return;
            }

            // Perform null check for 'TextLayout' property 'Value'
            if (!(textLayoutInfo["Value"] is List<object> attributes))
            {
                return;
            }

            var textLayoutJsonFormat = attributes.FirstOrDefault(
                    x => (x as Dictionary<string, object>)?["Name"].ToString() == "VerticalAlignment")
                as Dictionary<string, object>;

            if (textLayoutJsonFormat != null && PrimitiveValueConverter.TryConvert(
                    textLayoutJsonFormat["Value"], out int verticalAlignment)
                                             && verticalAlignment == 4)
            {
                textLayoutJsonFormat["Value"] = 128;
                this._isModified = true;
            }
        }

        /// <summary>
        /// Returns an empty string when the entry has no Name, so callers treat it as a nameless
        /// property that matches no name they look for.
        /// </summary>
        private static string GetPropertyNameValue(IDictionary<string, object> property)
        {
            return property.TryGetValue("Name", out var nameValue) ? nameValue.ToString() : string.Empty;
        }

        #endregion
    }
}
