/*
 * Migrates screen data in two passes that must run in this order. The first pass reads
 * Hierarchy.inf. Each first-level screen folder that lacks an InitialScreenID gets one, taken from
 * its first subfolder's ScreenID, and _map records which folder ScreenID leads to it. That map is
 * then used to set the F1 frame inside each matching master screen's Blank1 object. The second
 * pass strips Hidden flags from the input limits of numeric displays that override their input
 * range, and turns master screens without a MasterScreenType into plain screens.
 */
using Bellero.Shared.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class ScreenMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        private readonly IMigrationDependency _migrationDependency;
        /// <summary>
        /// Passed to LegacyFileMigrator as a bare name, not combined with CurrentProjectCachePath
        /// as the Screens path in UpdateFrameScreenId is.
        /// </summary>
        private readonly string FileName = "Hierarchy.inf";
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_SCREEN";
        /// <summary>
        /// Filled only by UpdateInitialScreenId and read by UpdateFrameScreenId. The key is a
        /// first-level folder's ScreenID as text and the value is the InitialScreenID given to it.
        /// For example, a folder with ScreenID 5 whose first subfolder has ScreenID 12 stores "5"
        /// -&gt; 12.
        /// </summary>
        private readonly Dictionary<string, int> _map = new Dictionary<string, int>();

        public ScreenMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
            _migrationDependency = migrationDependency;
        }

        protected override System.Threading.Tasks.Task MigrateAsync()
        {
            // The frame pass needs files still typed MasterScreen and needs _map already filled.
            // It must therefore run before RemoveHiddenProperties, which may retype master screens
            // to Screen.
            UpdateInitialAndFrameScreenIds();
            RemoveHiddenProperties();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void RemoveHiddenProperties()
        {
            // Only the Screens pass may retype master screens; Contents files get only the
            // Hidden-flag cleanup.
            RemoveHiddenProperty("Screens", true);
            RemoveHiddenProperty("Contents", false);
        }

        private void RemoveHiddenProperty(string directory, bool isScreenFolder)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Skips any file whose full path contains "binding", matched case-sensitively.
            foreach (var item in Directory.EnumerateFiles(directory, "*.dat").Where(f => !f.Contains("binding")))
            {
                bool isDataChanged = false;
                var data = LegacyFileMigrator.Read(item);
                if (data is null)
                {
                    continue;
                }

                if (data.TryGetValue("GraphicalObjects", out object graphicalObject))
                {
                    if (graphicalObject is IDictionary<string, object> graphicalObjectDictionary &&
                        graphicalObjectDictionary.TryGetValue("Children", out object children))
                    {
                        if (children is IEnumerable<object> graphicalObjects)
                        {
                            // Each child is cast to a dictionary, so the list must hold only
                            // dictionaries. The |= keeps the flag true once any child reports a
                            // change.
                            foreach (IDictionary<string, object> childProp in graphicalObjects)
                            {
                                isDataChanged |= RemoveHiddenPropertyRecursive(childProp);
                            }
                        }
                    }
                }

                // A master screen without a MasterScreenType key becomes an ordinary Screen; one
                // that has the key keeps its type. Files with no change are not rewritten.
                if (isScreenFolder && data.TryGetValue("Type", out object type) &&
                    type.ToString() == "MasterScreen" && !data.ContainsKey("MasterScreenType"))
                {
                    data["Type"] = "Screen";
                    isDataChanged = true;
                }

                if (isDataChanged)
                {
                    LegacyFileMigrator.Write(item, data, IsLastStep);
                }
            }
        }

        /// <summary>
        /// Acts only on a NumericDisplay whose Properties is a list. While scanning the properties
        /// by Name it keeps the last OverwriteInputRange, InputMin and InputMax it sees. When
        /// OverwriteInputRange's Value is the boolean true, a Hidden key set to true is removed
        /// from InputMin and InputMax. Returns whether anything was removed.
        /// </summary>
        private bool RemoveHiddenProperty(IDictionary<string, object> childProp)
        {
            var isDataUpdated = false;
            if (childProp.TryGetValue("Type", out object type) && type.ToString().
                Equals("NumericDisplay", StringComparison.Ordinal)
                && childProp.TryGetValue("Properties", out object propvalue))
            {
                IDictionary<string, object> overwriteInput = null;
                IDictionary<string, object> InputMin = null;
                IDictionary<string, object> InputMax = null;

                if (propvalue is IList<object> stuctProperties)
                {
                    foreach (var field in stuctProperties.OfType<IDictionary<string, object>>())
                    {
                        if (field.TryGetValue("Name", out var name))
                        {
                            switch (name.ToString())
                            {
                                case "OverwriteInputRange":
                                    overwriteInput = field;
                                    break;

                                case "InputMin":
                                    InputMin = field;
                                    break;

                                case "InputMax":
                                    InputMax = field;
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }

                // value.Equals(true) matches only a boxed bool true, so a string "true" or the
                // number 1 does not enable the cleanup.
                if (overwriteInput != null && overwriteInput.TryGetValue("Value", out object value)
                    && value.Equals(true))
                {
                    if (InputMin != null && InputMin.TryGetValue("Hidden", out object hiddenvalue) && hiddenvalue.Equals(true))
                    {
                        InputMin.Remove("Hidden");
                        isDataUpdated = true;
                    }

                    if (InputMax != null && InputMax.TryGetValue("Hidden", out hiddenvalue) && hiddenvalue.Equals(true))
                    {
                        InputMax.Remove("Hidden");
                        isDataUpdated = true;
                    }
                }
            }
            return isDataUpdated;
        }

        /// <summary>
        /// A node whose Children is a list is treated as a container. Each child that has its own
        /// Children key recurses, every other child is checked as a possible NumericDisplay, and
        /// the container itself is not checked. A node without a list under Children is checked
        /// directly.
        /// </summary>
        private bool RemoveHiddenPropertyRecursive(IDictionary<string, object> prop)
        {
            bool isDataUpdated = false;
            if (prop.TryGetValue("Children", out object children))
            {
                if (children is IList<object> contents)
                {
                    foreach (IDictionary<string, object> field in contents)
                    {
                        if (field.ContainsKey("Children"))
                        {
                            isDataUpdated |= RemoveHiddenPropertyRecursive(field);
                        }
                        else
                        {
                            isDataUpdated |= RemoveHiddenProperty(field);
                        }
                    }
                    return isDataUpdated;
                }
            }
            isDataUpdated = RemoveHiddenProperty(prop);

            return isDataUpdated;
        }

        /// <summary>
        /// Rewrites Hierarchy.inf after adding initial IDs and only then walks the screen files,
        /// because the frame pass looks up _map entries that UpdateInitialScreenId adds. A null
        /// read, or a Hierarchy value that is not a dictionary, skips both steps.
        /// </summary>
        private void UpdateInitialAndFrameScreenIds()
        {
            var data = LegacyFileMigrator.Read(FileName);
            if (!(data?["Hierarchy"] is IDictionary<string, object> hierarchyDictionary))
            {
                return;
            }

            UpdateInitialScreenId(hierarchyDictionary);
            LegacyFileMigrator.Write(FileName, data, IsLastStep);

            UpdateFrameScreenId();
        }

        public override ObjectType ObjectType => ObjectType.Screen;

        /// <summary>
        /// Returns the same dictionary when its Type is the string MasterScreen (ordinal
        /// comparison), otherwise null, so callers use it as a filter.
        /// </summary>
        private object IsMasterScreen(IDictionary<string, object> data)
        {
            if (data is not null && data.TryGetValue("Type", out var type) &&
                type is string stringType && type.ToString().Equals("MasterScreen"))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// Finds the dictionary named Blank1 in a list and returns its Children list when there is
        /// one. If Blank1 has no list under Children, the Blank1 dictionary itself is returned, and
        /// GetFrameDictionary then finds nothing because it accepts only lists.
        /// </summary>
        private object GetBlankObject(object data)
        {
            object blankObject = null;
            if (data is IList<object> list)
            {
                blankObject = list.OfType<IDictionary<string, object>>().FirstOrDefault(x => x.ContainsKey("Name")
                                                                                        && x["Name"].ToString().Equals("Blank1"));
                if (blankObject != null && ((IDictionary<string, object>)blankObject).TryGetValue("Children", out var blankObjectChildren) &&
                    blankObjectChildren is IList<object>)
                {
                    return blankObjectChildren;
                }
            }

            return blankObject;
        }

        /// <summary>
        /// Returns the first dictionary named F1 in a list, or null for any other input or when
        /// none matches.
        /// </summary>
        private IDictionary<string, object> GetFrameDictionary(object data)
        {
            IDictionary<string, object> frameObject = null;
            if (data is IList<object> list)
            {
                frameObject = list.OfType<IDictionary<string, object>>().
                                    FirstOrDefault(x => x.ContainsKey("Name") && x["Name"].
                                    ToString().Equals("F1"));
            }

            return frameObject;
        }

        private object ExtractGraphicalObjects(object data)
        {
            if (data is IDictionary<string, object> screenObjectDictionary &&
                screenObjectDictionary.TryGetValue("GraphicalObjects", out var graphicalObject))
            {
                if (graphicalObject is IDictionary<string, object> graphicalObjectDictionary &&
                    graphicalObjectDictionary.TryGetValue("Children", out var children) &&
                    children is IList<object>)
                {
                    return children;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Handles each .dat file in the cached Screens folder that TryReadFile ties to a _map
        /// entry. The master screen's Blank1 -&gt; F1 frame gets its ScreenId set to the mapped
        /// initial ID. A missing ScreenId property is added; an existing one changes only when its
        /// value converts to -1. Example: panel5.dat with _map "5" -&gt; 12 and an F1 ScreenId of
        /// -1 ends with ScreenId 12.
        /// </summary>
        public void UpdateFrameScreenId()
        {
            var screenPath = Path.Combine(_migrationDependency.CurrentProjectCachePath, "Screens");
            if (!Directory.Exists(screenPath))
            {
                return;
            }

            var files = Directory.EnumerateFiles(screenPath, "*.dat").Select(x => new FileInfo(x));
            foreach (var fileInfo in files)
            {
                bool isFrameUpdateRequired = false;
                if (TryReadFile(fileInfo, out var output, out var screenId))
                {
                    var data = LegacyFileMigrator.Read(output);
                    var masterScreenObject = IsMasterScreen(data);
                    // A file number of 0 is excluded even when _map holds "0".
                    if (masterScreenObject != null && screenId != 0)
                    {
                        var masterGraphicalObject = ExtractGraphicalObjects(masterScreenObject);
                        if (masterGraphicalObject != null)
                        {
                            var blankObject = GetBlankObject(masterGraphicalObject);
                            if (blankObject != null && GetFrameDictionary(blankObject) is IDictionary<string, object> frameDictionary &&
                                frameDictionary.TryGetValue("Properties", out var screenProperties))
                            {
                                if (screenProperties is IList<object> propertyList)
                                {
                                    var frameScreenId = propertyList.OfType<IDictionary<string, object>>().
                                                                     FirstOrDefault(property => property["Name"].ToString() == "ScreenId");

                                    // TryReadFile succeeds only for ids present in _map, so this
                                    // lookup finds its entry.
                                    _map.TryGetValue(screenId.ToString(CultureInfo.InvariantCulture), out int newScreenId);
                                    if (frameScreenId == null)
                                    {
                                        var screen_Id = new Dictionary<string, object>
                                        {
                                            { "Name", "ScreenId" },
                                            { "Type", "Int" },
                                            { "Bindable", 3 },
                                            { "Value", newScreenId },
                                        };

                                        propertyList.Add(screen_Id);
                                        isFrameUpdateRequired = true;
                                    }

                                    // The !isFrameUpdateRequired guard also keeps this check off
                                    // the branch above, where frameScreenId is null.
                                    if (!isFrameUpdateRequired && frameScreenId["Name"].ToString() == "ScreenId" &&
                                        frameScreenId.TryGetValue("Value", out var value) && PrimitiveValueConverter.TryConvert(value, out int screenIdValue) && screenIdValue == -1)
                                    {
                                        frameScreenId["Value"] = newScreenId;
                                        isFrameUpdateRequired = true;
                                    }

                                    if (isFrameUpdateRequired)
                                    {
                                        LegacyFileMigrator.Write(output, data, IsLastStep);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The name must match panel\d+.dat, ignoring case, and the first run of digits in the name
        /// is the screen id. Success also needs _map to hold that id as text and is reported by a
        /// non-empty output path. For example, Panel5.dat with _map "5" gives the cached Screens
        /// path of that file and screenId 5.
        /// </summary>
        private bool TryReadFile(FileInfo fileInfo, out string output, out int screenId)
        {
            output = string.Empty;

            screenId = 0;
            if (Regex.Match(fileInfo.Name, @"panel\d+.dat", RegexOptions.IgnoreCase).Success)
            {
                Regex.Match(fileInfo.Name, @"\d+").Value.TryParseToInt32(out int matchedScreenId);
                if (_map.ContainsKey(matchedScreenId.ToString(CultureInfo.InvariantCulture)))
                {
                    try
                    {
                        output = Path.Combine(_migrationDependency.CurrentProjectCachePath, "Screens", fileInfo.Name);
                        screenId = matchedScreenId;
                    }
                    catch
                    {
                        output = string.Empty;
                    }
                }
            }

            return !string.IsNullOrEmpty(output);
        }

        /// <summary>
        /// Handles only a root of Type ScreensFolder named Screens. Each child that is a folder of
        /// Type FirstLevelFolder and has no InitialScreenID gets one, taken from its first
        /// subfolder's ScreenID through GetScreenId. The folder's own ScreenID is then mapped to
        /// that value in _map. A folder that already has InitialScreenID is not mapped, so its
        /// panels get no frame update.
        /// </summary>
        private void UpdateInitialScreenId(IDictionary<string, object> hierarchy)
        {
            if (hierarchy.TryGetValue("Type", out object type) && type.ToString() == "ScreensFolder" &&
                hierarchy.TryGetValue("FolderName", out object name) && name.ToString() == "Screens")
            {
                hierarchy.TryGetValue("Children", out object childrenValue);
                // Any enumerable of objects passes this test; other types are skipped silently.
                var children = childrenValue as IEnumerable<object>;

                if (children != null)
                {
                    foreach (var child in children.OfType<IDictionary<string, object>>())
                    {
                        // The Folder value is unboxed as a bool, so it must hold a boolean.
                        if (child.TryGetValue("Folder", out object isFolder) && (bool)isFolder &&
                            child.TryGetValue("Type", out object childType) && childType.ToString() == "FirstLevelFolder")
                        {
                            child.TryGetValue("Properties", out object propertiesValue);
                            if (!(propertiesValue is List<object> properties))
                            {
                                // A first-level folder whose Properties is not a List<object> ends
                                // the whole method, so later folders are not processed either.
                                return;
                            }

                            if (!IsInitialScreenIdAvailable(properties))
                            {
                                child.TryGetValue("Children", out object firstLevelFolderChildrenValue);

                                if (!(firstLevelFolderChildrenValue is List<object> firstLevelFolderChildren))
                                {
                                    // This likewise ends the whole scan, not just this folder.
                                    return;
                                }

                                // Proceeds only when the subfolder's ScreenID converts to an int.
                                // GetScreenId returns null when there are fewer than two children
                                // or no matching subfolder.
                                if (PrimitiveValueConverter.TryConvert(GetScreenId(firstLevelFolderChildren), out int screenId))
                                {
                                    var initialScreenIdObject = new Dictionary<string, object>
                                    {
                                        { "Name", "InitialScreenID" },
                                        { "FullName", "InitialScreenID" },
                                        { "Type", "Int" },
                                        { "Value", screenId }
                                    };

                                    properties.Add(initialScreenIdObject);
                                    // Reads the first-level folder's own ScreenID, which is the
                                    // key that panel file numbers are later matched against.
                                    GetScreenIdFromProperties(properties, out var screenId1);

                                    if (screenId1 != null)
                                    {
                                        // Dictionary.Add throws if two first-level folders share a
                                        // ScreenID value.
                                        _map.Add(screenId1.ToString(), screenId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first property named exactly InitialScreenID. Properties without a Name are
        /// skipped, and an empty list gives false.
        /// </summary>
        private static bool IsInitialScreenIdAvailable(List<object> properties)
        {
            bool isAvailable = false;

            foreach (IDictionary<string, object> p in properties.OfType<IDictionary<string, object>>())
            {
                if (p.TryGetValue("Name", out object nameValue))
                {
                    isAvailable = nameValue.ToString().Equals("InitialScreenID", StringComparison.Ordinal);

                    if (isAvailable)
                    {
                        break;
                    }
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Needs more than one child. The first child whose Folder prints as True and whose Type is
        /// Folder supplies its ScreenID value. Otherwise, or when that child's Properties is not a
        /// list, the result is null.
        /// </summary>
        private static object GetScreenId(List<object> children)
        {
            if (children.Count > 1)
            {
                var firstScreenFolder = children.OfType<IDictionary<string, object>>().FirstOrDefault(f => f["Folder"].ToString() == "True" && f["Type"].ToString() == "Folder");

                if (firstScreenFolder != null)
                {
                    firstScreenFolder.TryGetValue("Properties", out object firstScreenProperties);

                    if (!(firstScreenProperties is List<object> folderProperties))
                    {
                        return null;
                    }

                    if (GetScreenIdFromProperties(folderProperties, out object screenId))
                    {
                        return screenId;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever a ScreenID property dictionary exists, even without a Value; in
        /// that case screenId1 is null.
        /// </summary>
        private static bool GetScreenIdFromProperties(List<object> folderProperties, out object screenId1)
        {
            var screenIdProperty = FindProperty(folderProperties, "ScreenID");
            screenId1 = null;
            if (screenIdProperty is IDictionary<string, object> screenId)
            {
                screenId.TryGetValue("Value", out object value);
                screenId1 = value;
                return true;
            }

            return false;
        }

        private static object FindProperty(List<object> properties, string propertyName)
        {
            return properties.FirstOrDefault(item => IsPropertyNameMatch(item, propertyName));
        }

        /// <summary>
        /// Ordinal, case-sensitive match on the Name entry. Non-dictionaries and entries without a
        /// Name never match.
        /// </summary>
        private static bool IsPropertyNameMatch(object property, string nameToMatch)
        {
            return property is IDictionary<string, object> dictionary
                && dictionary.TryGetValue("Name", out var name)
                && name.ToString().Equals(nameToMatch, StringComparison.Ordinal);
        }
    }
}
