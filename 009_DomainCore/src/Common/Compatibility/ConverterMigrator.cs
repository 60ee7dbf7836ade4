/*
 * Turns each legacy converter's property dictionary into a Converter model and then into a
 * ConverterEntity for the converter database. CreateModelAsync first rewrites legacy unit enum
 * values and lets the base class build the model. For range converters it then rebuilds the
 * model's Range list from the legacy range entries. Bound range fields are not set on the model
 * but queued on the MigrationContext as BindingEntity records, while literal and color values go
 * into the matching struct fields. Entities receive increasing Order values in the order they are
 * converted.
 */
using Domain.Core.Internals;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using System.Globalization;
using System.Collections;
using Domain.Core.ConverterManagement;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common.Compatibility;

internal class ConverterMigrator : FileToDbMigratorBase<Converter, ConverterEntity>
{
    /// <summary>
    /// Counter for entity Order, per migrator instance: the first converted entity gets 1, the
    /// second 2, and so on.
    /// </summary>
    private int _order;
    private readonly string _destinationDbPath;

    /// <summary>
    /// Legacy category id whose unit values above PI_PRESSURE_UNIT_AT are shifted down by one in
    /// GetNewEnumValue.
    /// </summary>
    private const int PressureCategoryID = 4;
    private const int PI_PRESSURE_UNIT_AT = 5;

    /// <summary>
    /// Maps a legacy unit category id to the offset added to its legacy unit values; a category id
    /// outside 0 to 5 makes GetNewEnumValue throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<int, int> CategoryMappingDictionary = new ()
    {
        { 0, 5 },
        { 1, 7 },
        { 2, 0 },
        { 3, 15 },
        { 4, 22 },
        { 5, 30 },
    };

    public ConverterMigrator(
        string srcFilePath,
        string destinationDbPath,
        MigrationContext migrationContext)
        : base(srcFilePath, migrationContext, new ConverterModelSchemaConverter(migrationContext))
    {
        _destinationDbPath = destinationDbPath;
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.Converter;
    }

    protected override async Task<(Converter, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
    {
        // The legacy Type is copied to SubType before the base builds the model, and every later
        // check here reads SubType.
        properties[Constants.SubType] = properties[Constants.Type];
        // Unit values must be rewritten before the base class builds the model from this same
        // dictionary.
        ConvertUnitEnumValues(properties);

        var (model, id) = await base.CreateModelAsync(properties).ConfigureAwait(false);
        if (properties.TryGetValue("Description", out string? description))
        {
            (model.GetProperty("Description") as IPropertyInternal)
                ?.SetValueInternal(description);
        }

        // Only range converters that carry a legacy Properties list go further; all others keep
        // the model as the base class built it.
        if (!properties.TryGetValue(Constants.Properties, out List<object>? converterProperties) ||
            properties[Constants.SubType].ToString()!= Constants.RangeProperty)
        {
            return (model, id);
        }

        // With a non-empty list, the model's existing ranges are cleared only when a Range entry
        // is present; an empty list only refreshes the range list properties.
        if (converterProperties.Any())
        {
            var rangeObject = (IListProperty)model.GetProperty(Constants.RangeProperty);
            foreach (var item in converterProperties)
            {
                if (item is Dictionary<string, object> dictionaryValue &&
                    dictionaryValue[Constants.NameProperty].ToString() == Constants.RangeProperty)
                {
                    rangeObject.RemoveRange(0, rangeObject.Count);
                    break;
                }
            }
            // Appends one list element per legacy range and queues bindings for bound fields; the
            // model's UniqueId becomes the ObjectId of those bindings.
            UpdateRanges(converterProperties, rangeObject, properties, model.UniqueId);

            ConverterModelFactory.UpdateRangeListProperties(model);
        }
        else
        {
            ConverterModelFactory.UpdateRangeListProperties(model);
        }

        return (model, id);
    }

    /// <summary>
    /// Only Unit converters are rewritten. Entries are read in list order, so a FromUnit or ToUnit
    /// entry is rewritten only after a Category entry has been seen, using the most recent
    /// category; entries before it keep their legacy value.
    /// </summary>
    private static void ConvertUnitEnumValues(IDictionary<string, object> properties)
    {
        if (properties[Constants.SubType].ToString() != "Unit" ||
            !properties.TryGetValue(Constants.Properties, out List<object>? converterProperties))
        {
            return;
        }

        int legacyCategoryID = -1;

        foreach (var item in converterProperties)
        {
            if (item is Dictionary<string, object> dictionaryValue)
            {
                if (dictionaryValue[Constants.NameProperty].ToString() == "Category")
                {
                    legacyCategoryID = Convert.ToInt32(dictionaryValue[Constants.Value], CultureInfo.InvariantCulture);
                }

                if (legacyCategoryID < 0)
                {
                    continue;
                }

                if (dictionaryValue[Constants.NameProperty].ToString() == "FromUnit" ||
                    dictionaryValue[Constants.NameProperty].ToString() == "ToUnit")
                {
                    int legacyValues = Convert.ToInt32(dictionaryValue[Constants.Value], CultureInfo.InvariantCulture);
                    // The entry is replaced in place, so the base class later reads the new value
                    // from the same dictionary.
                    dictionaryValue[Constants.Value] = GetNewEnumValue(legacyCategoryID, legacyValues);
                }
            }
        }
    }

    /// <summary>
    /// Worked values: category 1 with value 2 gives 7 + 2 = 9; category 4 with value 3 gives 22 + 3
    /// = 25; category 4 with value 7 is above 5, so it gives 22 + 7 - 1 = 28.
    /// </summary>
    private static int GetNewEnumValue(int categoryId, int oldValue)
    {
        if (categoryId == PressureCategoryID && oldValue > PI_PRESSURE_UNIT_AT)
        {
            return CategoryMappingDictionary[categoryId] + oldValue - 1;
        }

        return CategoryMappingDictionary[categoryId] + oldValue;
    }

    /// <summary>
    /// The legacy Id is read as a 64-bit integer with the invariant culture, so numeric strings
    /// parse the same under any current culture.
    /// </summary>
    protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
    {
        return new LegacyId(Convert.ToInt64(properties[Constants.Id], CultureInfo.InvariantCulture));
    }

    protected override MigratedItem CreateMigratedItem(PropertyObject model, ConverterEntity entity)
    {
        return new ConverterMigratedItem(entity.UniqueId, entity.Name, model.SubType, entity.ConverterType);
    }

    protected override DbContextBase GetDbContext()
    {
        return new ConverterDbContext(_destinationDbPath)
        {
            StoreInfo = MigrationContext?.StoreInfo
        };
    }

    protected override ConverterEntity ConvertModelToEntity(Converter model)
    {
        var entity = ConverterModelFactory.ConvertToEntity(model);
        // Pre-increment makes Order start at 1 and follow the order of ConvertModelToEntity calls.
        entity.Order = ++_order;
        return entity;
    }

    /// <summary>
    /// Seeds the result with the converter's own Name and Id, then adds each FromType or ToType
    /// entry from the legacy list; a second entry with the same name makes Add throw
    /// ArgumentException.
    /// </summary>
    public static Dictionary<string, object> GetFromAndTwoType(List<object> converterProperties, IDictionary<string, object> properties)
    {
        var dataTypes = new Dictionary<string, object> { { Constants.Name, properties[Constants.Name] }, { Constants.Id, properties[Constants.Id] } };
        foreach (var item in converterProperties)
        {
            if (item is Dictionary<string, object> dictionaryValue)
            {
                if (dictionaryValue[Constants.NameProperty].ToString() == "FromType" ||
                    dictionaryValue[Constants.NameProperty].ToString() == "ToType")
                {
                    dataTypes.Add(dictionaryValue[Constants.NameProperty].ToString()!, dictionaryValue[Constants.ValueProperty]);
                }
            }
        }

        return dataTypes;
    }

    public void UpdateRanges(List<object> converterProperties, IListProperty rangeObject, IDictionary<string, object> properties, Guid modelUniqueId)
    {
        var dataTypeDictionary = GetFromAndTwoType(converterProperties, properties);
        // This UniqueId becomes each range binding's ObjectId in GeBindingData.
        dataTypeDictionary.Add(Constants.UniqueIdProperty, modelUniqueId);
        // A missing FromType or ToType defaults to RangeFromFields.FromRange or
        // RangeToFields.ToRange, so a FromData field is then named FromData_FromRange.
        if (!dataTypeDictionary.ContainsKey("FromType"))
        {
            dataTypeDictionary["FromType"] = (int)RangeFromFields.FromRange;
        }

        if (!dataTypeDictionary.ContainsKey("ToType"))
        {
            dataTypeDictionary["ToType"] = (int)RangeToFields.ToRange;
        }

        // Only the first Range entry whose value is a list is used; the loop stops after it.
        foreach (var item in converterProperties.OfType<Dictionary<string, object>>())
        {
            if (item.TryGetValue(Constants.Name, out string? name) && name == Constants.RangeProperty)
            {
                if (item[Constants.ValueProperty] is List<object> values)
                {
                    UpdateRangeList(values, dataTypeDictionary, rangeObject!);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Element indexes come from orderName, which advances only for dictionary values; each element
    /// is looked up by that index as an invariant string, such as "0" or "1".
    /// </summary>
    private void UpdateRangeList(ICollection values, Dictionary<string, object> dataTypes, IListProperty listProperty)
    {
        int orderName = 0;
        // Add receives the count of legacy ranges and is skipped when there are none.
        if (values.Count != 0)
        {
            listProperty.Add(values.Count);
        }

        foreach (var value in values)
        {
            if (value is Dictionary<string, object> itemValue)
            {
                var structProperty = (StructProperty)listProperty.GetProperty(orderName.ToString(CultureInfo.InvariantCulture));
                UpdateRange(itemValue, orderName++, dataTypes, structProperty);
                // When orderName reaches values.Count, the current element is the last one and is
                // marked as the else condition; with three ranges, element 2 gets IsElseCondition.
                if (orderName == values.Count)
                {
                    structProperty.SetValue(Constants.IsElseCondition, true);
                }
            }
        }
    }

    /// <summary>
    /// Each legacy field entry goes one of three ways: a dictionary value is a binding queued on
    /// the MigrationContext, a list value is a color written into the matching Value_ struct, and
    /// anything else is set directly on the range element. A range without a Value entry is left
    /// unchanged.
    /// </summary>
    private void UpdateRange(Dictionary<string, object> dictionaryValue, int orderName, Dictionary<string, object> dataTypes,
                                StructProperty structProperty)
    {
        if (!dictionaryValue.TryGetValue(Constants.ValueProperty, out object? value))
        {
            return;
        }

        foreach (var item in (IList<object>)value)
        {
            if (item is Dictionary<string, object> itemValue)
            {
                var value1 = itemValue[Constants.ValueProperty];
                var name = itemValue[Constants.NameProperty].ToString();

                if (value1 is Dictionary<string, object> bindingDictionary)
                {
                    // A binding without a Source is skipped, so that field keeps its default.
                    var source = (Dictionary<string, object>)bindingDictionary[Constants.Source];
                    if (source is null)
                    {
                        continue;
                    }

                    // The source's Name becomes the binding text; for example, the FromData field
                    // of element 0 targets Range[0].FromData_FromRange.
                    string propertyFullName = source[Constants.Name]?.ToString()!;
                    MigrationContext!.AddBinding(
                        GeBindingData(orderName, dataTypes, propertyFullName, name!, Constants.RangeProperty),
                        ObjectType.ConverterRange,
                        null,
                        propertyFullName, null);
                }
                else if (value1 is IList<object> colorValueList)
                {
                    // For a ToData entry whose ToType is RangeToFields.ToRange, the struct looked
                    // up is Value_ToRange.
                    var colorValueProperty = (StructProperty)structProperty.GetProperty("Value_" + GetDataTypeCombinedName(name!, dataTypes, true));
                    UpdateColorValue(colorValueList, colorValueProperty);
                }
                else
                {
                    structProperty.SetValue(GetDataTypeCombinedName(name!, dataTypes, false), value1);
                }
            }
        }
    }

    /// <summary>
    /// Update Color Value
    /// </summary>
    private static void UpdateColorValue(IList<object> colorValueList, StructProperty structProperty)
    {
        // Only entries whose Name equals Constants.Value are copied into the color struct.
        foreach (var item in colorValueList.OfType<Dictionary<string, object>>())
        {
            if (item.TryGetValue(Constants.Name, out string? name) && name == Constants.Value)
            {
                structProperty.SetValue(Constants.Value, item[Constants.Value]);
            }
        }
    }

    /// <summary>
    /// Turns the stored FromType or ToType value into its enum name with Enum.GetName; any other
    /// type name yields an empty string.
    /// </summary>
    private static string GetDataType(string dataTypeName, object dataTypeValue)
    {
        return dataTypeName switch
        {
            "FromType" => Enum.GetName(typeof(RangeFromFields), dataTypeValue)!,
            "ToType" => Enum.GetName(typeof(RangeToFields), dataTypeValue)!,
            _ => string.Empty
        };
    }

    /// <summary>
    /// Builds a range field name: Condition always maps to RangeCondition; FromData and ToData look
    /// up FromType and ToType and append the enum name after an underscore; a name with no matching
    /// type entry is returned unchanged.
    /// </summary>
    private static string GetDataTypeCombinedName(string entryName, Dictionary<string, object> dataTypes, bool returnTypeOnly = false)
    {
        if (entryName == "Condition")
        {
            return "RangeCondition";
        }

        string typeName = entryName switch
        {
            "FromData" => "FromType",
            "ToData" => "ToType",
            _ => entryName
        };
        if (dataTypes.TryGetValue(typeName, out object? typeValue))
        {
            if (returnTypeOnly)
            {
                return GetDataType(typeName, typeValue);
            }

            return entryName + '_' + GetDataType(typeName, typeValue);
        }

        return entryName;
    }

    /// <summary>
    /// Creates a one-way object-property binding owned by the converter: ObjectFullName and
    /// ObjectId come from the Name and UniqueId stored in dataTypes, and a fresh Guid identifies
    /// the binding itself.
    /// </summary>
    private static BindingEntity GeBindingData(int orderName, Dictionary<string, object> dataTypes, string id, string name, string subType)
    {
        return new BindingEntity
        {
            Id = Guid.NewGuid(),
            ObjectType = ObjectType.Converter,
            SubType = subType,
            BindingText = id,
            BindingMode = BindingMode.OneWay,
            BindingType = BindingType.ObjectProperty,
            ObjectFullName = dataTypes[Constants.Name].ToString()!,
            ObjectId = Guid.Parse(dataTypes[Constants.UniqueIdProperty].ToString()!),
            PropertyFullName = $"Range[{orderName}].{GetDataTypeCombinedName(name, dataTypes)}",
        };
    }
}
