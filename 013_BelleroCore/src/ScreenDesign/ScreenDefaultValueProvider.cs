/*
 * Turns Lua scripts into default property values for screen objects. A definition script lists
 * entries with Name and Type, a values script maps property names to values, and the two are
 * paired by name. EnumerateProperties and its helpers flatten nested tables into PropertyInfo
 * items whose names are built with AppendPropertyName. GetPropertiesDataFromScript builds nested
 * dictionaries of Name, Type and Default instead. Scripts are first loaded by SetScript into a
 * scratch table keyed by file name, so each later ContainsKey, Invoke or indexer lookup depends on
 * the file name matching the constant used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.ScriptServices;
using Bellero.ScriptServices.Core;
using Domain.Core.Common;
using Bellero.ScriptServices.Interfaces;
using Bellero.Shared;
using Domain.Core;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using static Domain.Core.PropertySystem.PropertyExtensions;

using Bellero.ScriptServices.Interfaces.Services;

namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// ScriptProvider and ThemeService are not declared here; the constructor passes their sources
    /// to the base class, and every script and theme lookup below goes through them.
    /// </summary>
    internal class ScreenDefaultValueProvider : DefaultValueProviderBase, IScreenDefaultValueProvider
    {
        /// <summary>
        /// Each name is both the .lua file name searched for and the key SetScript stores the
        /// loaded script under, so changing one changes both.
        /// </summary>
        private const string DefinitionName = "PropertyDefinition";

        private const string ValuesName = "PropertyValues";

        private const string PrivateDefinitionName = "PrivatePropertyDefinition";

        private const string PrivateValuesName = "PrivatePropertyValues";

        #region basic contants
        /// <summary>
        /// These strings are keys read from definition tables and written into result dictionaries,
        /// and List, StructList and Struct are also the Type values that select how a nested table
        /// is expanded.
        /// </summary>
        public const string Name = "Name";

        public const string Type = "Type";

        public const string List = "List";

        public const string SubType = "SubType";

        public const string String = "String";

        public const string Sort = "Sort";

        public const string StructList = "StructList";

        public const string Struct = "Struct";

        public const string Default = "Default";

        public const string Value = "Value";
        #endregion
        public ScreenDefaultValueProvider(IScriptProvider scriptProvider, IAppEnvService appEnvService, IThemeService themeService) : base(scriptProvider, appEnvService, themeService)
        {

        }

        /// <summary>
        /// Width and Height are set as Int32 after the script defaults are built, so they are
        /// applied on top of whatever the global script gave.
        /// </summary>
        public PropertyInfoCollection GetGlobalDefaults(string actualTypeName)
        {
            var collection = GetGlobalScriptDefaults(actualTypeName);

            // The type's default size (its Settings script), read through BRASANO.Core's ObjectSettings: that type
            // holds a System.Windows.Media.Stretch (PresentationCore), so this part of the global defaults needs WPF.
            var defaultSettings = BRASANO.Core.GraphicObjects.ObjectSettings.GetSettings(actualTypeName);
            collection.SetValue("Width", defaultSettings.DesiredWidth, PrimitiveType.Int32);
            collection.SetValue("Height", defaultSettings.DesiredHeight, PrimitiveType.Int32);
            return collection;
        }

        /// <summary>
        /// The global defaults that the global GlobalPropertyDefinition script of CommonScripts gives.
        /// </summary>
        internal PropertyInfoCollection GetGlobalScriptDefaults(string actualTypeName)
        {
            // A null or empty name is rejected before any script is touched.
            if (string.IsNullOrEmpty(actualTypeName))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(actualTypeName));
            }

            // The global table is fetched with an empty name and must expose a
            // GlobalPropertyDefinition function; the exception text speaks of the type name
            // although the check is on the global table.
            var baseScriptTable = ScriptProvider.GetGlobal("");
            if (!baseScriptTable.ContainsKey("GlobalPropertyDefinition"))
            {
                throw new ArgumentException("Wrong type Name");
            }

            // The function's result is the list of definitions, and the non-static overload reads
            // defaults from those definitions alone, with no values table.
            var propertyDefinitions = baseScriptTable.Invoke("GlobalPropertyDefinition");

            var propertiesData = GetPropertiesDataFromScript(propertyDefinitions);

            return ConvertToPropertyInfoCollection(propertiesData, actualTypeName);
        }

        /// <summary>
        /// DataBox values come only from the bellero scripts of the current theme, with no
        /// definition table, so every key of the values script becomes a property.
        /// </summary>
        protected override IEnumerable<PropertyInfo> EnumeratePropertyValues(string actualTypeName)
        {

            // DataBox is matched by the enum member's name, so actualTypeName must use exactly
            // that spelling.
            if (actualTypeName == ObjectType.DataBox.ToString())
            {
                return (EnumerateValueFromBelleRoScripts(actualTypeName) ??
                        Enumerable.Empty<PropertyInfo>());
            }
            

            // No folder for the type under the layout objects root selects the graphic-object
            // path: definitions come from the graphic objects base folder and values from the
            // current theme's scripts, public properties first, then private ones. Otherwise
            // definitions and values both come from the layout objects root and no private scripts
            // are read.
            var directoryNotPresent = !Directory.Exists(Path.Combine(FilePaths.LayoutObjectsScriptRootPath, actualTypeName));
            if (directoryNotPresent)
            {
                // The private lookup returns null when either private script is absent; the
                // null-coalescing turns that into an empty sequence so the concatenation still
                // works.
                return (
                        EnumeratePropertyValues(actualTypeName, FilePaths.GraphicObjectsBaseDirPath, ThemeService.GetCurrentThemeScriptPath()) ??
                        Enumerable.Empty<PropertyInfo>()
                       )
                       .Concat(EnumeratePrivatePropertyValues(actualTypeName, FilePaths.GraphicObjectsBaseDirPath, ThemeService.GetCurrentThemeScriptPath()) ??
                               Enumerable.Empty<PropertyInfo>());
            }
            return EnumeratePropertyValues(actualTypeName, FilePaths.LayoutObjectsScriptRootPath,
                FilePaths.LayoutObjectsScriptRootPath);
        }

        private IEnumerable<PropertyInfo> EnumeratePrivatePropertyValues(string type, string directoryName, string valueDirectoryName)
        {
            // Both paths are resolved before loading, so a type without private scripts yields
            // null here instead of the exception SetScript throws for a missing file.
            var privatePropertyDefinitionsPath = FilePaths.GetAnyFilePath($"{type}\\{PrivateDefinitionName}.lua", directoryName);
            var privatePropertyValuesPath = FilePaths.GetAnyFilePath($"{type}\\{PrivateValuesName}.lua", valueDirectoryName);
            if (privatePropertyDefinitionsPath == null || privatePropertyValuesPath == null)
            {
                return null;
            }
            var baseScriptTable = NeoLuaHelper.CreateTable();
            // Definitions are searched in directoryName and values in valueDirectoryName, which
            // lets a theme folder supply values for definitions kept elsewhere.
            SetScript(PrivateDefinitionName, type, baseScriptTable, directoryName);
            SetScript(PrivateValuesName, type, baseScriptTable, valueDirectoryName);

            // SetScript skips storing a script that loads to null, so this check is what reports
            // such a script.
            if (!baseScriptTable.ContainsKey(PrivateDefinitionName) || !baseScriptTable.ContainsKey(PrivateValuesName))
            {
                throw new ArgumentException("Wrong type name", nameof(type));
            }
            // The definitions script is called as a function that returns the list, while the
            // values script is used as a table as it stands.
            var definitionsTable = baseScriptTable.Invoke(PrivateDefinitionName);
            var valuesTable = baseScriptTable[PrivateValuesName];
            return EnumerateProperties(type, definitionsTable, valuesTable);
        }

        /// <summary>
        /// Same steps as the private overload, but a missing file is not tolerated: SetScript
        /// throws when either script cannot be found.
        /// </summary>
        private IEnumerable<PropertyInfo> EnumeratePropertyValues(string type, string directoryName, string valueDirectoryName)
        {
            var baseScriptTable = NeoLuaHelper.CreateTable();
            SetScript(DefinitionName, type, baseScriptTable, directoryName);
            SetScript(ValuesName, type, baseScriptTable, valueDirectoryName);
           
            // SetScript adds nothing when a script loads to null, so a missing key here means one
            // of the two scripts produced no value.
            if (!baseScriptTable.ContainsKey(DefinitionName) || !baseScriptTable.ContainsKey(ValuesName))
            {
                throw new ArgumentException("Wrong type name", nameof(type));
            }

            var definitionsTable = baseScriptTable.Invoke(DefinitionName);
            var valuesTable = baseScriptTable[ValuesName];
            return EnumerateProperties(type, definitionsTable, valuesTable);
        }

        /// <summary>
        /// Only a values script is loaded; passing null definitions makes EnumerateProperties walk
        /// the values table's own keys.
        /// </summary>
        private IEnumerable<PropertyInfo> EnumerateValueFromBelleRoScripts(string type)
        {
            // Values are looked up in a folder named after the current theme inside the bellero
            // scripts theme path.
            var customThemeEnergyBelleRoScriptsDirectory = Path.Combine(FilePaths.BelleRoScriptsThemePath, ThemeService.CurrentTheme);

            var matchedValues = NeoLuaHelper.CreateTable();
            // The type folder is searched only under the current theme's folder, so switching
            // themes changes which values are found.
            SetScript(ValuesName, type, matchedValues, customThemeEnergyBelleRoScriptsDirectory);

            
            if (!matchedValues.ContainsKey(ValuesName))
            {
                throw new ArgumentException("Wrong type name", nameof(type));
            }

            var valuesTable = matchedValues[ValuesName];
            return EnumerateProperties(type, null, valuesTable);
        }

     
        /// <summary>
        /// Entries lacking Name or Type, or whose name has no value, are skipped silently. Example:
        /// a definition {Name="Color", Type="String"} with values {Color="Red"} gives
        /// {Name:"Color", Type:"String", Default:"Red"}.
        /// </summary>
        public static IList<object> GetPropertiesDataFromScript(IScriptTable definitionsTable, IScriptTable valuesTable)
        {
            var resultData = new List<object>();
            var definitions = definitionsTable.ToList();
            // Values are indexed by key, so the result follows the order of the definitions, not
            // of the values script.
            var matchedValues = valuesTable.ToDictionary();
            foreach (var definition in definitions)
            {
                if (!definition.ContainsKey(Name) || !definition.ContainsKey(Type))
                {
                    continue;
                }

                var attributeName = definition[Name].ToValue().ToString();
                var attributeType = definition[Type].ToValue().ToString();

                if (!matchedValues.ContainsKey(attributeName))
                {
                    continue;
                }

                var matchedDefinition = matchedValues[attributeName];
                var data = new Dictionary<string, object> { { Name, attributeName }, { Type, attributeType } };

                // Only table values need the definition's Type to decide their shape; a scalar
                // value becomes the Default directly.
                if (matchedDefinition.IsTable())
                {
                    AddDataBasedOnTableType(attributeType, definition, data, matchedDefinition);
                }
                else
                {
                    var defaultValue = matchedDefinition.ToValueDeep();
                    data.Add(Default, defaultValue);
                }

                resultData.Add(data);
            }

            return resultData;
        }

        /// <summary>
        /// Shapes a table value according to the definition's Type: List, StructList, or any other
        /// type treated as a nested structure.
        /// </summary>
        private static void AddDataBasedOnTableType(string aType, IScriptTable def, Dictionary<string, object> data, IScriptTable value)
        {
            if (aType == List)
            {
                // A List without a SubType entry is treated as a list of strings.
                var subType = def.ContainsKey(SubType) ? def[SubType].ToValue().ToString() : String;
                data.Add(SubType, subType);

                // Each list element must itself be a table; only its first key/value pair is kept,
                // as a one-entry dictionary, and an empty element table makes First throw.
                var defaults = value.ToList()
                    .Select(childValuesTable => childValuesTable.ToDictionary().First())
                    .Select(child => new Dictionary<string, object> { { child.Key, child.Value.ToValue() } })
                    .Cast<object>()
                    .ToList();
                data.Add(Default, defaults);
            }
            else if (aType == StructList)
            {
                if (def.ContainsKey(Sort))
                {
                    // Sort is copied as the raw script value, not converted.
                    data.Add(Sort, def[Sort]);
                }

                // The first entry of the definition's Default list serves as the struct definition
                // for every element of the value list.
                var structDefault = def[Default].ToList().FirstOrDefault();
                var defaults = value.ToList().Select(structValue => GetPropertiesDataFromScript(structDefault, structValue)).Cast<object>().ToList();
                data.Add(Default, defaults);
            }
            else
            {
                // A nested Default in the definition acts as the definition list for the nested
                // value; without one the whole value is converted as it is.
                if (def.ContainsKey(Default))
                {
                    var defaultAttributes = def[Default];
                    data.Add(Default, GetPropertiesDataFromScript(defaultAttributes, value));
                }
                else
                {
                    var defaultValue = value.ToValueDeep();
                    data.Add(Default, defaultValue);
                }
            }
        }

        /// <summary>
        /// Enumerates the properties.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="definitionsTable">The definitions table.</param>
        /// <param name="valuesTable">The values table.</param>
        /// <param name="parentPropertyName">Name of the parent property.</param>
        /// <returns></returns>
        public static IEnumerable<PropertyInfo> EnumerateProperties(string typeName, IScriptTable definitionsTable, IScriptTable valuesTable, string parentPropertyName = null)
        {
            // Definitions may come back null, and then the values alone drive the loop.
            var (definitions, values) = GetDefinitionsAndValues(definitionsTable, valuesTable);
            // Casting to the non-generic IEnumerable lets one loop walk either the definition list
            // or the values dictionary's key/value pairs.
            foreach (var definition in definitions ?? (IEnumerable)values)
            {
                string name;
                string type = null;
                IScriptTable definitionTable;
                IScriptTable value;
                if (definitions == null)
                {
                    // Without definitions the value table serves as its own definition and type
                    // stays null, so a nested table falls through to the last branch of
                    // EnumerateGrandChildProperties.
                    var keyValue = (KeyValuePair<string, IScriptTable>)definition;
                    name = keyValue.Key;
                    value = keyValue.Value;
                    definitionTable = value;
                }
                else
                {
                    definitionTable = (IScriptTable)definition;
                    // Definitions whose name is missing or has no matching value are skipped, like
                    // in GetPropertiesDataFromScript.
                    if (!TryGetNameAndType(definitionTable, values, out name, out type))
                    {
                        continue;
                    }
                    value = values[name];
                }

                // Only nested calls pass a parent name, so top-level properties keep their bare
                // names.
                name = parentPropertyName?.AppendPropertyName(name) ?? name;
                if (value.IsTable())
                {
                    foreach (var child in EnumerateGrandChildProperties(typeName, type, definitionTable, value, name))
                    {
                        yield return child;
                    }
                }
                else
                {
                    // Leaf values are always tagged as String, whatever Type the definition
                    // declares.
                    yield return new PropertyInfo(name, value.ToValue(), PrimitiveType.String);
                }
            }
        }

        /// <summary>
        /// Decides whether the definitions can be used to pair names with values.
        /// </summary>
        private static (IList<IScriptTable>, IDictionary<string, IScriptTable>) GetDefinitionsAndValues(IScriptTable definitionsTable, IScriptTable valuesTable)
        {
            IList<IScriptTable> definitions = definitionsTable?.ToList();
            var values = valuesTable.ToDictionary();
            // Only the first definition is tested; if it fails, all definitions are dropped and
            // the values are enumerated by key. An empty list stays non-null, so the loop over it
            // yields no properties at all.
            if (definitions != null && definitions.Count > 0 && !TryGetNameAndType(definitions[0], values, out _, out _))
            {
                definitions = null;
            }

            return (definitions, values);
        }

        /// <summary>
        /// Returns false when Name or Type is absent or the name has no value; in the last case
        /// name and type are already filled in.
        /// </summary>
        private static bool TryGetNameAndType(IScriptTable def, IDictionary<string, IScriptTable> values, out string name, out string type)
        {
            name = null;
            type = null;
            if (!def.ContainsKey(Name) || !def.ContainsKey(Type))
            {
                return false;
            }

            name = def[Name].ToValue().ToString();
            type = def[Type].ToValue().ToString();

            if (!values.ContainsKey(name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expands a table value by the definition's Type, recursing through EnumerateProperties
        /// with the current name as prefix.
        /// </summary>
        private static IEnumerable<PropertyInfo> EnumerateGrandChildProperties(string typeName, string type, IScriptTable def, IScriptTable value, string name)
        {
            if (type == List)
            {
                foreach (var prop in EnumerateListTypeProperties(typeName, def, value, name))
                {
                    yield return prop;
                }
            }
            else if (type == StructList)
            {
                var structDefault = def[Default].ToList().FirstOrDefault();
                var listValues = value.ToList();
                // Both StructList and List elements are numbered from GetStartIndex, so the same
                // two property names on the same two types get one-based names here too.
                var startIndex = GetStartIndex(typeName, name);
                for (var idx = 0; idx < listValues.Count; idx++)
                {
                    var style = listValues[idx];
                    var propIndex = startIndex + idx;

                    foreach (var property in AppendtoName(typeName, name, startIndex, structDefault, style, idx, propIndex))
                    {
                        yield return property;
                    }
                }
            }
            else
            {
                // With a nested Default its entries act as definitions; otherwise the value's own
                // keys are enumerated.
                if (def.ContainsKey(Default))
                {
                    var defaultAttributes = def[Default];
                    foreach (var prop in EnumerateProperties(typeName, defaultAttributes, value, name))
                    {
                        yield return prop;
                    }
                }
                else
                {
                    foreach (var prop in EnumerateProperties(typeName, null, value, name))
                    {
                        yield return prop;
                    }
                }
            }
        }

        /// <summary>
        /// Table elements recurse with no definitions, while scalar elements become properties
        /// typed by SubType, defaulting to String.
        /// </summary>
        private static IEnumerable<PropertyInfo> EnumerateListTypeProperties(string typeName, IScriptTable def, IScriptTable value, string name)
        {
            var subType = def.ContainsKey(SubType) ? def[SubType].ToValue().ToString() : String;
            var listValues = value.ToList();
            var startIndex = GetStartIndex(typeName, name);
            for (var idx = 0; idx < listValues.Count; idx++)
            {
                var listElement = listValues[idx];
                var isList = listElement.IsTable();
                var propIndex = startIndex + idx;
                if (isList)
                {
                    foreach (var property in AppendtoName(typeName, name, startIndex, null, listElement, idx, propIndex))
                    {
                        yield return property;
                    }
                }
                else
                {
                    // When numbering starts at 1, every element is also written under its
                    // zero-based position.
                    if (startIndex > 0)
                    {
                        yield return new PropertyInfo(name.AppendPropertyName(idx), listElement.ToValue(), subType);
                    }

                    yield return new PropertyInfo(name.AppendPropertyName(propIndex), listElement.ToValue(), subType);
                }
            }
        }

        /// <summary>
        /// For table elements, mirrors the scalar numbering in EnumerateListTypeProperties: with a
        /// start index above zero, each element is enumerated twice, once under its zero-based
        /// position and once under propIndex.
        /// </summary>
        private static IEnumerable<PropertyInfo> AppendtoName(string typeName, string name, int startIndex, IScriptTable definitionsTable, IScriptTable listElement, int idx, int propIndex)
        {
            if (startIndex > 0)
            {
                foreach (var property in EnumerateProperties(typeName, definitionsTable, listElement, name.AppendPropertyName(idx)))
                {
                    yield return property;
                }
            }

            foreach (var property in EnumerateProperties(typeName, definitionsTable, listElement, name.AppendPropertyName(propIndex)))
            {
                yield return property;
            }
        }

        /// <summary>
        /// Only Channels and DataScalesDivide on BlockTrend or TrendGraph are numbered from 1;
        /// every other list starts at 0.
        /// </summary>
        private static int GetStartIndex(string typeName, string propertyName)
        {
            if ((propertyName == "Channels" || propertyName == "DataScalesDivide") && (typeName == "BlockTrend" || typeName == "TrendGraph"))
            {
                return 1;
            }
            return 0;
        }

        #region Non-static version of the method
        /// <summary>
        /// Unlike the static overload, an entry without Name or Type throws, and defaults come from
        /// the definitions themselves since no values table is involved.
        /// </summary>
        private IList<object> GetPropertiesDataFromScript(IScriptTable definitionsTable)
        {
            var resultData = new List<object>();
            var definitions = definitionsTable.ToList();

            foreach (var definition in definitions)
            {
                if (!definition.ContainsKey(Name))
                {
                    throw Exceptions.KeyNotFoundException(Name);
                }
                if (!definition.ContainsKey(Type))
                {
                    throw Exceptions.KeyNotFoundException(Type);
                }

                var attributeName = definition[Name].ToValue().ToString();
                var attributeType = definition[Type].ToValue().ToString();

                var data = new Dictionary<string, object> { { Name, attributeName }, { Type, attributeType } };

                // An entry is left out only when it is a table and the helper flags it as a Struct
                // with no Default; the helper itself always returns true.
                if (!(definition.IsTable() && AddDataBasedOnTableType(attributeType, definition, data, out var isStruct) && isStruct))
                {
                    resultData.Add(data);
                }
            }

            return resultData;
        }

        /// <summary>
        /// Reads every default from the definition table itself: List takes the elements of def's
        /// list part, StructList builds one entry per element of def's list from the first Default
        /// entry, and Struct recurses into its Default.
        /// </summary>
        private bool AddDataBasedOnTableType(string aType, IScriptTable def, Dictionary<string, object> data, out bool isStruct)
        {
            isStruct = false;
            if (aType == List)
            {
                var subType = def.ContainsKey(SubType) ? def[SubType].ToValue().ToString() : String;
                data.Add(SubType, subType);

                var defaults = def.ToList()
                    .Select(childValuesTable => childValuesTable.ToDictionary().First())
                    .Select(child => new Dictionary<string, object> { { child.Key, child.Value.ToValue() } })
                    .Cast<object>()
                    .ToList();
                data.Add(Default, defaults);
            }
            else if (aType == StructList)
            {
                if (def.ContainsKey(Sort))
                {
                    data.Add(Sort, def[Sort]);
                }

                var structDefault = def[Default].ToList().FirstOrDefault();
                var defaults = def.ToList().Select(structValue => GetPropertiesDataFromScript(structDefault)).Cast<object>().ToList();
                data.Add(Default, defaults);
            }
            else if (aType == Struct)
            {
                // A Struct with no Default sets isStruct, which makes the caller drop the entry;
                // isStruct stays false for every other path.
                if (!def.ContainsKey(Default))
                {
                    isStruct = true;
                    return true;
                }

                var defaultAttributes = def[Default];
                data.Add(Default, GetPropertiesDataFromScript(defaultAttributes));
            }
            else
            {
                // Types other than List, StructList and Struct read their Default entry from the
                // definition.
                var defaultValue = def[Default].ToValueDeep();
                data.Add(Default, defaultValue);
            }
            return true;
        }
        /// <summary>
        /// Searches dirs for the type's subfolder file, built with a backslash separator, and
        /// throws when none of them has it.
        /// </summary>
        private void SetScript(string fileName, string type, IScriptTable table, params string[] dirs)
        {
            var definitionPath = FilePaths.GetAnyFilePath($"{type}\\{fileName}.lua", dirs);
            if (definitionPath == null)
            {
                throw new ArgumentException("Lua file is not present");
            }
            var scriptTable = ScriptProvider.Get(definitionPath, false, true);
            if (scriptTable != null)
            {
                // The script is stored under its file name without extension, which is the same as
                // fileName, wrapped when it is a table and as a plain value otherwise; a null
                // script leaves the table untouched.
                table.SetMemberValue(Path.GetFileNameWithoutExtension(definitionPath), scriptTable.IsTable() ? scriptTable.GetWrappedTable() : scriptTable.ToValue());
            }
        }

        #endregion
    }
}
