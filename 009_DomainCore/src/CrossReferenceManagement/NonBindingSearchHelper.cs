/*
 * Builds the reference items for non-binding searches: security-level comparisons on screens and
 * their children, string constants in script blocks, and direct texts on project objects. Each
 * item records the target id, property full name and parent ids, which the security-level
 * replacers later use to build patches. Direct-text searches only look at property names listed in
 * a JSON map read from Configs/Directtext.dat under the given folder. The map is held in a static
 * field after its first successful read. All searches are lazy iterators, so no work is done until
 * the caller enumerates them.
 */
namespace Domain.Core.CrossReferenceManagement;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ScreenDesign;
using Domain.Core.Serialization;
using Newtonsoft.Json;

internal static class NonBindingSearchHelper
{
    /// <summary>
    /// Objects with these subtypes have list-like text properties that are matched by
    /// SearchInStructListProperties instead of by the name map.
    /// </summary>
    private static readonly string[] StructListObjectNames = new[] { "AlarmSummary", "NStateLamp", "IngredientViewer", "DropdownList" };

    /// <summary>
    /// Cached on first read and never reloaded, so later calls ignore a different bellero path.
    /// It is not guarded against concurrent first use.
    /// </summary>
    private static IDictionary<string, object> _propertyMapper;

    private static readonly string DirectTextFilePath = Path.Combine("Configs", "Directtext.dat");

    /// <summary>
    /// Walks every screen and all of its descendants, yielding one item per integer property whose
    /// name contains SecurityLevel and whose value passes the requested comparison.
    /// </summary>
    internal static IEnumerable<IReferenceItem> SearchSecurityLevelProperty(NonBindingSearchInfo searchInfo, List<PropertyObject> screenList, CancellationToken cancellationToken)
    {
        var securityLevelSearchData = searchInfo.SecurityLevelData;
        foreach (var propertyObject in screenList)
        {
            foreach (var child in propertyObject.EnumerateSelfAndAllChildren())
            {
                // System graphic objects whose properties cannot be edited are left out of the
                // results.
                if (child is GraphicObject graphicObject && graphicObject.IsSystem && !graphicObject.ArePropertiesEditable)
                {
                    continue;
                }

                foreach (var property in child.EnumerateAllProperties())
                {
                    if (!property.Name.Contains("SecurityLevel"))
                    {
                        continue;
                    }

                    var securityLevelVal = property.GetValue();
                    // Only int values can be compared; a property holding anything else is
                    // skipped.
                    if (securityLevelVal is not int)
                    {
                        continue;
                    }

                    // Example: with operator ">=" and value 3, a level of 5 matches and a level of
                    // 2 does not.
                    if (securityLevelSearchData.Operator.Operator((int)securityLevelVal, securityLevelSearchData.Value))
                    {
                        // Example: a button Start on screen Main gives Main.Start.SecurityLevel,
                        // while the screen's own property gives Main.SecurityLevel.
                        var path = child is GraphicObject
                            ? propertyObject.Name + "." + child.Name + "." + property.FullName
                            : propertyObject.Name + "." + property.FullName;

                        // SourcePath carries the current level as text, and ParentIds holds only
                        // the top-level screen's id.
                        yield return new NonBindingReferenceItem
                        {
                            TargetPath = path,
                            TargetType = child.Type.ToString(),
                            TargetSubType = child.SubType,
                            SourcePath = securityLevelVal.ToString(),
                            TargetId = child.UniqueId,
                            TargetPropertyName = property.FullName,
                            ParentIds = new List<Guid> { propertyObject.UniqueId },
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports each non-empty String property named Value inside Constant script blocks that
    /// matches the search text.
    /// </summary>
    internal static IEnumerable<IReferenceItem> SearchScriptProperty(IScriptSectionCollection sections, Guid uniqueId, string searchText, bool isCaseSensitive, string screenName)
    {
        var isTextScriptMode = ScriptModeConfiguration.IsTextScriptMode;

        foreach (var block in sections.EnumerateBlocks().Where(x => x.ScriptTypeName.Equals("Constant", StringComparison.Ordinal)))
        {
            foreach (var property in block.EnumerateAllProperties())
            {
                if (!property.Name.Equals("Value", StringComparison.Ordinal) || !property.Type.Equals("String", StringComparison.Ordinal))
                {
                    continue;
                }

                var value = property.GetValue() as string;
                if (value == null || string.IsNullOrEmpty(value) || !value.Like(searchText, isCaseSensitive))
                {
                    continue;
                }

                // In text script mode the path names the screen's editor, e.g. "Main Editor";
                // otherwise it is the screen and block type, e.g. "Main.Constant".
                yield return new NonBindingReferenceItem
                {
                    TargetPath = isTextScriptMode ? screenName + " Editor" : screenName + "." + block.ScriptTypeName,
                    TargetType = block.Type.ToString(),
                    TargetSubType = block.SubType,
                    SourcePath = value,
                    TargetId = block.UniqueId,
                    TargetPropertyName = property.FullName,
                    ParentIds = new List<Guid> { uniqueId },
                };
            }
        }
    }

    /// <summary>
    /// The parent ids go into a HashSet, so an id given both as parentPropertyObject and in the
    /// object's own ParentIds appears once.
    /// </summary>
    public static IReferenceItem CreateReferenceItem(IProperty property, PropertyObject propertyObject, PropertyObject parentPropertyObject = null)
    {
        var referenceList = new HashSet<Guid>();
        if (parentPropertyObject != null)
        {
            referenceList.Add(parentPropertyObject.UniqueId);
        }

        if (propertyObject.ParentIds != null)
        {
            referenceList.AddRange(propertyObject.ParentIds);
        }

        return new NonBindingReferenceItem
        {
            TargetPath = propertyObject.FullName + "." + property.FullName,
            TargetType = propertyObject.Type.ToString(),
            TargetSubType = propertyObject.SubType,
            SourcePath = property.GetValue().ToString(),
            TargetId = propertyObject.UniqueId,
            TargetPropertyName = property.FullName,
            ParentIds = referenceList.ToList(referenceList.Count),
        };
    }

    /// <summary>
    /// Container objects (screens, master screens, folders, contents) are searched together with
    /// all their descendants; any other object type only has its own properties checked against the
    /// name map.
    /// </summary>
    public static IEnumerable<IReferenceItem> GetDirectTextSearchResult(string belleRoPathSearch, ICollection<PropertyObject> allMatchedPropertyObjects, string searchText, bool isCaseSensitive)
    {
        foreach (var propertyObject in allMatchedPropertyObjects)
        {
            switch (propertyObject.Type)
            {
                case ObjectType.Screen:
                case ObjectType.MasterScreen:
                case ObjectType.Folder:
                case ObjectType.Content:
                    foreach (var child in propertyObject.EnumerateSelfAndAllChildren())
                    {
                        // Folders use the Folder entry of the map and every other child uses the
                        // Screen entry. Screen-like children use the subtype key Screen, and other
                        // children use their own SubType, e.g. a child with SubType Button reads
                        // the Button list.
                        var toBeSearchedPropertyNames = GetPropertiesToSearch(belleRoPathSearch, child.Type == ObjectType.Folder ? ObjectType.Folder.ToString() : ObjectType.Screen.ToString(), child.Type == ObjectType.Screen || child.Type == ObjectType.MasterScreen || child.Type == ObjectType.Content ? ObjectType.Screen.ToString() : child.SubType);

                        if (toBeSearchedPropertyNames == null)
                        {
                            // A null result means the map has no entry for that type; the break
                            // stops walking the rest of this object's children and moves on to the
                            // next object.
                            break;
                        }

                        foreach (var property in child.EnumerateAllProperties())
                        {
                            // Navigation switch properties and struct-list subtypes bypass the
                            // name list and are matched by their own rules.
                            if (IsNavigationSwitchProperty(child, property) || (child.SubType != null && StructListObjectNames.Contains(child.SubType)))
                            {
                                foreach (var refItem in SearchInStructListProperties(searchText, child, property, propertyObject, isCaseSensitive))
                                {
                                    yield return refItem;
                                }

                                continue;
                            }

                            // A listed name may match either the short name or the full name of
                            // the property.
                            if (!toBeSearchedPropertyNames.Contains(property.Name) && !toBeSearchedPropertyNames.Contains(property.FullName))
                            {
                                continue;
                            }

                            var value = property.GetValue() as string;
                            if (value == null || string.IsNullOrEmpty(value) || !value.Like(searchText, isCaseSensitive))
                            {
                                continue;
                            }

                            // A child of the same type as the matched object, such as the object
                            // itself, adds no extra parent; deeper children get the matched
                            // object's id as a parent.
                            if (child.Type == propertyObject.Type)
                            {
                                yield return CreateReferenceItem(property, child);
                            }
                            else
                            {
                                yield return CreateReferenceItem(property, child, propertyObject);
                            }
                        }
                    }

                    break;
                default:
                    // No subtype is passed, so a map entry that is a dictionary gives an empty
                    // list and nothing is reported.
                    var propertiesToSearch = GetPropertiesToSearch(belleRoPathSearch, propertyObject.Type.ToString());

                    if (propertiesToSearch != null)
                    {
                        // The outer loop runs over the listed names, so a property named twice in
                        // the map is reported twice.
                        foreach (var validProperty in propertiesToSearch)
                        {
                            foreach (var property in propertyObject.EnumerateAllProperties())
                            {
                                if (validProperty.ToString().Equals(property.FullName, StringComparison.Ordinal))
                                {
                                    var value = property.GetValue() as string;
                                    if (value == null || string.IsNullOrEmpty(value) || !value.Like(searchText, isCaseSensitive))
                                    {
                                        continue;
                                    }

                                    yield return CreateReferenceItem(property, propertyObject);
                                }
                            }
                        }
                    }

                    break;
            }
        }
    }

    private static bool IsNavigationSwitchProperty(PropertyObject child, IProperty property)
    {
        return (child is Folder || child is Screen) && property.FullName.StartsWith("NavigationSwitch", StringComparison.Ordinal);
    }

    /// <summary>
    /// Each rule below is checked on its own, and only non-empty string values are considered.
    /// </summary>
    private static IEnumerable<IReferenceItem> SearchInStructListProperties(string searchText, PropertyObject child, IProperty property, PropertyObject propertyObject, bool isCaseSensitive)
    {
        var propertyValue = property.GetValue() as string;
        if (propertyValue == null || string.IsNullOrEmpty(propertyValue))
        {
            yield break;
        }

        if (child.SubType == null && property.FullName.StartsWith("NavigationSwitch", StringComparison.Ordinal) && propertyValue.Like(searchText, isCaseSensitive))
        {
            yield return CreateReferenceItem(property, child, propertyObject);
        }

        // Objects without a subtype, such as folders and screens, only use the navigation switch
        // rule above.
        if (child.SubType == null)
        {
            yield break;
        }

        if (child.SubType.Equals("DropdownList", StringComparison.Ordinal) && property.FullName.StartsWith("Items", StringComparison.Ordinal) && propertyValue.Like(searchText, isCaseSensitive))
        {
            yield return CreateReferenceItem(property, child, propertyObject);
        }

        if (child.SubType.Equals("AlarmSummary", StringComparison.Ordinal) || child.SubType.Equals("IngredientViewer", StringComparison.Ordinal))
        {
            if (property.FullName.EndsWith("Title", StringComparison.Ordinal) && propertyValue.Like(searchText, isCaseSensitive))
            {
                yield return CreateReferenceItem(property, child, propertyObject);
            }
        }

        // The full name must end with the literal text States.*.Text.
        if (child.SubType.Equals("NStateLamp", StringComparison.Ordinal) && property.FullName.EndsWith("States.*.Text", StringComparison.Ordinal) && propertyValue.Like(searchText, isCaseSensitive))
        {
            yield return CreateReferenceItem(property, child, propertyObject);
        }
    }

    /// <summary>
    /// Content shares the Screen entry. A missing type gives null, and a list entry is returned as
    /// is. A dictionary entry returns the list under the subtype, and anything else gives an empty
    /// list. The returned list is the cached map's own instance.
    /// </summary>
    internal static IList<object> GetPropertiesToSearch(string belleRoFilePath, string type, string subType = null)
    {
        type = type == "Content" ? "Screen" : type;
        if (!GetDirectTextPropertyMap(belleRoFilePath).TryGetValue(type, out var value))
        {
            return null;
        }

        return value switch
        {
            List<object> listValue => listValue,
            Dictionary<string, object> dict when !string.IsNullOrEmpty(subType) && dict.TryGetValue(subType, out var subTypeValue) && subTypeValue is List<object> subTypeList => subTypeList,
            _ => new List<object>()
        };
    }

    private static IDictionary<string, object> GetDirectTextPropertyMap(string belleRoFilePath)
    {
        if (_propertyMapper != null)
        {
            return _propertyMapper;
        }

        // The path is relative to the bellero folder. A missing file throws here on every call,
        // because nothing is cached until a read succeeds.
        using var directTextFile = new StreamReader(File.OpenRead(Path.Combine(belleRoFilePath, DirectTextFilePath)));
        var directTextData = directTextFile.ReadToEnd();
        var jsonDeserializerOptions = new JsonSerializerSettings();
        jsonDeserializerOptions.Converters.Add(new JsonToDictionaryConverter());
        // The cast throws InvalidCastException if the JSON does not deserialize to a Dictionary,
        // and in that case nothing is cached.
        _propertyMapper = (Dictionary<string, object>)JsonConvert.DeserializeObject(directTextData, JsonToDictionaryConverter.DictionaryType, jsonDeserializerOptions);
        return _propertyMapper;
    }
}
