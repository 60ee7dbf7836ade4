using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Builds property objects from stored definitions, changes their subtype, deep-copies them and
    /// imports them from dictionary-shaped data. Property trees are created from the definition
    /// tree: single-value types become leaves, lists become list properties, and everything else
    /// becomes a struct whose children are built recursively.
    /// </summary>
    internal class PropertyObjectFactory : IPropertyObjectFactory, IPropertyObjectFactoryInternal
    {
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        private readonly IGraphicObjectDefaultSizeProvider _objectDefaultSizeProvider;

        public PropertyObjectFactory(IPropertyDefinitionStore propertyDefinitionStore, IEnumDefinitionStore enumDefinitionStore, IGraphicObjectDefaultSizeProvider objectDefaultSizeProvider = null)
        {
            _propertyDefinitionStore = propertyDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(propertyDefinitionStore));
            _enumDefinitionStore = enumDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(enumDefinitionStore));
            _objectDefaultSizeProvider = objectDefaultSizeProvider;
        }

        [ExcludeFromCodeCoverage]
        public ScriptBlock CreateScriptObject(ScriptBlockType type, string subType)
        {
            return (ScriptBlock)CreatePropertyObject(ObjectType.Block, PropertyExtensions.JoinPropertyNames(new[] { type.ToString(), subType }));
        }

        public T CreatePropertyObject<T>(ObjectType objectType, string subType = null, string name = null, StoreInfo storeInfo = default) where T : PropertyObject
        {
            return (T)CreatePropertyObject(objectType, subType, name, storeInfo);
        }

        public PropertyObject CreatePropertyObject(ObjectType objectType, string subType = null, string name = null, StoreInfo storeInfo = default)
        {
            // Accessory objects get no property definitions and no properties at all. They are
            // created directly with a null subtype.
            if (objectType == ObjectType.Accessory)
                return CreateDriverAndEquipmentPropertyObject(name);

            var propertyDefinitions = _propertyDefinitionStore.GetPropertyDefinitions(objectType, subType, storeInfo);
            name = string.IsNullOrEmpty(name) ? GetDefaultName() : name;
            var propertyObject = CreateModel(objectType, subType, name, propertyDefinitions, storeInfo);
            // Properties are produced lazily and handed to SetProperties, which is expected to
            // enumerate them. The object must already exist here because every property keeps a
            // reference to its owner.
            var properties = CreatePropertiesFromDefinitions(propertyObject, propertyDefinitions, false);

            propertyObject.SetProperties(properties);
            return propertyObject;
        }

        public void ChangeType(PropertyObject propertyObject, string subType)
        {
            if (subType == null)
                throw new ArgumentNullException(nameof(subType));
            if (propertyObject == null)
                throw new ArgumentNullException(nameof(propertyObject));

            // The subtype is changed before the definitions are looked up, and all properties are
            // rebuilt. Values set under the old subtype are not carried over.
            propertyObject.ChangeSubType(subType);
            var propertyDefinitions = _propertyDefinitionStore.GetPropertyDefinitions(propertyObject.Type, subType);
            var properties = CreatePropertiesFromDefinitions(propertyObject, propertyDefinitions, false);
            propertyObject.SetProperties(properties);
        }

        private PropertyObject CreateDriverAndEquipmentPropertyObject(string name)
        {
            name = string.IsNullOrEmpty(name) ? GetDefaultName() : name;
            return CreateModel(ObjectType.Accessory, null, name, null, null);
        }

        public IProperty CreateListElementProperty(PropertyObject propertyObject, string propertyFullName, int index)
        {
            if (propertyObject == null)
                throw Exceptions.ArgumentNull(nameof(propertyObject));
            if (propertyFullName == null)
                throw Exceptions.ArgumentNull(nameof(propertyFullName));

            var propertyDefinition = _propertyDefinitionStore.GetPropertyDefinition(propertyObject.Type, propertyObject.SubType, propertyFullName);
            if (propertyDefinition == null)
                throw new PropertyDefinitionNotFoundException(propertyObject.Type, propertyObject.SubType, propertyFullName);

            if (!propertyDefinition.IsList)
                throw Exceptions.InvalidOperation("CreateListElementProperty can be called only for the List or StructList property.");

            // A single-value list element is a plain leaf named by the index. No element
            // definition is needed for it.
            if (IsSingleValueType(propertyDefinition.PropertyType))
                return CreateSingleValueProperty(propertyObject, index.ToString(NumberFormatInfo.InvariantInfo), propertyDefinition.PropertyType);

            var itemCount = propertyDefinition.Children.Count;
            // A struct list needs at least one element definition to build an element from.
            if (itemCount == 0)
                throw new PropertyDefinitionNotFoundException(propertyObject.Type, propertyObject.SubType, index.ToString(NumberFormatInfo.InvariantInfo));

            // This uses the same fallback as CreatePropertiesFromDefinitions: an index past the
            // last element definition takes definition 0, so any non-negative index produces a
            // struct element. A negative index is not guarded and would fail in the indexer.
            var elementDefinition = propertyDefinition.Children[(index >= itemCount) ? 0 : index];
            var properties = CreatePropertiesFromDefinitions(propertyObject, elementDefinition.Children, false);

            return CreateStructProperty(propertyObject, index.ToString(NumberFormatInfo.InvariantInfo), elementDefinition.PropertyType, properties);
        }

        private PropertyObject CreateModel(ObjectType objectType, string subType, string name, PropertyDefinitionCollection propertyDefinitions, StoreInfo storeInfo)
        {
            switch (objectType)
            {
                case ObjectType.Target:
                    return new SystemArchitecture.Target(name);

                case ObjectType.Driver:
                    return new SystemArchitecture.Driver(subType, name);

                case ObjectType.Equipment:
                    return new SystemArchitecture.Equipment(subType, name);

                case ObjectType.Variable:
                    return new VariableManagement.Variable(name);

                case ObjectType.VariableType:
                    return new VariableManagement.VariableType(name);

                case ObjectType.LocalVariable:
                    return new VariableManagement.LocalVariable(name);

                case ObjectType.VariableFolder:
                    return new VariableManagement.VariableFolder(name);

                case ObjectType.Screen:
                    return new ScreenDesign.Screen(name);

                case ObjectType.Content:
                    return new ScreenDesign.Content(name);

                case ObjectType.GraphicObject:
                    return CreateGraphicObject(name, subType, propertyDefinitions);

                case ObjectType.SystemNumericKeypad:
                    return new ScreenDesign.SystemNumericKeypad();

                case ObjectType.SystemStringKeypad:
                    return new ScreenDesign.SystemStringKeypad();

                case ObjectType.Converter:
                    return new ConverterManagement.Converter(subType, name);

                case ObjectType.RecipeFamily:
                    return new RecipeManagement.RecipeFamily(name);

                case ObjectType.RecipeGroup:
                    return new RecipeManagement.RecipeGroup(name);

                case ObjectType.RecipeControl:
                    return new RecipeManagement.RecipeControl(name);

                case ObjectType.Recipe:
                    return new RecipeManagement.Recipe(name);

                case ObjectType.Ingredient:
                    return new RecipeManagement.Ingredient(name);

                case ObjectType.UserGroup:
                    return new UserManagement.UserGroup(name);

                case ObjectType.User:
                    return new UserManagement.User(name);

                case ObjectType.UserSetting:
                    return new UserManagement.UserSettings();

                case ObjectType.AllAlarm:
                    return new AlarmManagement.AllAlarm();

                case ObjectType.AlarmGroup:
                    return new AlarmManagement.AlarmGroup(name);

                case ObjectType.Alarm:
                    return new AlarmManagement.AlarmObject(subType);

                case ObjectType.SystemErrorGroup:
                    return new AlarmManagement.SystemErrorGroup();

                case ObjectType.OperationLog:
                    return new AlarmManagement.OperationLog();

                case ObjectType.AllDataLogging:
                    return new DataLoggingManagement.AllDataLogging();

                case ObjectType.LoggingGroup:
                    return new DataLoggingManagement.LoggingGroup(name);

                case ObjectType.LoggingRecord:
                    return new DataLoggingManagement.LoggingRecord();

                case ObjectType.Accessory:
                    return new PropertyObject(objectType, subType, name);

                case ObjectType.SystemControl:
                    return new PropertyObject(objectType, subType, name);

                case ObjectType.Folder:
                    return new ScreenDesign.Folder(name);

                case ObjectType.MasterScreen:
                    return new ScreenDesign.MasterScreen(name);

                case ObjectType.ContentFolder:
                    return new ScreenDesign.ContentFolder(name);

                case ObjectType.ScanRate:
                    return new VariableManagement.ScanRate(name);

                case ObjectType.Initializer:
                    return new AccessoryManagement.Accessory(subType, name);

                case ObjectType.Project:
                    return new ProjectManagement.ProjectSettings(name);

                case ObjectType.Block:
                    return ScriptObjectFactory.CreateScriptObject(subType);

                case ObjectType.CompoundObject:
                    return new CompoundObjectManagement.CompoundObject(name, storeInfo);

                default:
                    return new PropertyObject(objectType, subType, name);
            }
        }

        private PropertyObject CreateGraphicObject(string name, string subType, PropertyDefinitionCollection propertyDefinitions)
        {
            var graphicObject = new ScreenDesign.GraphicObject(name, subType);

            // Without a size provider, the graphic object keeps its constructor defaults for size
            // and rotation.
            if (_objectDefaultSizeProvider == null)
                return graphicObject;

            var size = _objectDefaultSizeProvider.GetSizeInfo(subType);
            graphicObject.DesiredWidth = size.DesiredWidth;
            graphicObject.DesiredHeight = size.DesiredHeight;
            // The object is rotatable only when an "Angle" definition exists and is shown at
            // instance level.
            graphicObject.IsRotatable = propertyDefinitions.GetDirectItem("Angle") is { ShowAtInstance: true };

            return graphicObject;
        }

        IEnumerable<IProperty> IPropertyObjectFactoryInternal.CreatePropertiesFromDefinitions(PropertyObject propertyObject, PropertyDefinitionCollection propertyDefinitions)
        {
            if (propertyObject is null)
                throw new ArgumentNullException(nameof(propertyObject));

            if (propertyDefinitions is null)
                throw new ArgumentNullException(nameof(propertyDefinitions));

            return CreatePropertiesFromDefinitions(propertyObject, propertyDefinitions, false);
        }

        private IEnumerable<IProperty> CreatePropertiesFromDefinitions(PropertyObject propertyObject, PropertyDefinitionCollection propertyDefinitions, bool isListElements, int count = 0, int startIndex = 0)
        {
            var newCount = count;
            if (!isListElements)
                newCount = propertyDefinitions.Count;

            for (var i = 0; i < newCount; i++)
            {
                // A list can be longer than its element definitions. Any index beyond the last
                // definition reuses definition 0. For example, with 2 definitions and count 4,
                // indexes 0 to 3 use definitions 0, 1, 0, 0.
                var index = i >= propertyDefinitions.Count ? 0 : i;
                // Only list elements are named by their position plus the list's start index. For
                // example, with start index 1 the elements are named "1", "2" and so on. Non-list
                // properties keep their definition name.
                yield return CreatePropertyFromDefinition(propertyObject, propertyDefinitions, propertyDefinitions[index], isListElements ? (i + startIndex) : null);
            }
        }

        private IProperty CreatePropertyFromDefinition(PropertyObject propertyObject, PropertyDefinitionCollection propertyDefinitions, PropertyDefinition propertyDefinition, int? index)
        {
            var isSingleValueType = IsSingleValueType(propertyDefinition.PropertyType);
            var propertyName = index is not null ? index.ToString() : propertyDefinition.PropertyName;

            if (isSingleValueType && !propertyDefinition.IsList)
                return CreateSingleValueProperty(propertyObject, propertyName, propertyDefinition.PropertyType);

            if (propertyDefinition.IsList)
                return CreateListPropertyFromDefinition(propertyObject, propertyDefinitions, propertyDefinition, propertyName, isSingleValueType);

            var properties = CreatePropertiesFromDefinitions(propertyObject, propertyDefinition.Children, false);
            return CreateStructProperty(propertyObject, propertyName, propertyDefinition.PropertyType, properties);
        }

        private IProperty CreateListPropertyFromDefinition(PropertyObject propertyObject, PropertyDefinitionCollection propertyDefinitions, PropertyDefinition propertyDefinition, string propertyName, bool isSingleValueType)
        {
            // The default element count is chosen in order: first the number of comma-separated
            // columns from the sibling "$Available<name>" definition (column editors only), then
            // the definition's default value read as an int, then the number of child definitions.
            // For example, "A,B,C" gives 3 elements.
            var defaultCount = 0;
            if (propertyDefinition.PresentationType == "ColumnListEditor")
            {
                var columns = GetDefaultColumns(propertyDefinitions, propertyDefinition.PropertyName);
                if (columns != null)
                {
                    defaultCount = columns.Length;
                }
            }

            if (defaultCount == 0)
            {
                // A non-numeric default value falls back to the number of child definitions.
                defaultCount = PrimitiveValueConverter.TryConvert(PrimitiveType.Int32, propertyDefinition.DefaultValue) is int count
                    ? count
                    : propertyDefinition.Children.Count;
            }

            var children = isSingleValueType
                ? CreateSingleValueElements(propertyObject, propertyDefinition.PropertyType, defaultCount, propertyDefinition.ListStartIndex)
                : CreatePropertiesFromDefinitions(propertyObject, propertyDefinition.Children, true, defaultCount, propertyDefinition.ListStartIndex);
            return CreateListProperty(propertyObject, propertyName, propertyDefinition.PropertyType, children, defaultCount, propertyDefinition.ListStartIndex);
        }

        private static string[] GetDefaultColumns(PropertyDefinitionCollection propertyDefinitions, string columnPropertyName)
        {
            var columnNames = PrimitiveValueConverter.ConvertToString(propertyDefinitions[$"$Available{columnPropertyName}"]?.DefaultValue);
            // An empty or missing column list returns null, so the caller falls through to the
            // next source for the count rather than using zero.
            return string.IsNullOrEmpty(columnNames) ? null : columnNames.Split(',');
        }

        private static IEnumerable<IProperty> CreateSingleValueElements(PropertyObject propertyObject, string propertyType, int count, int startIndex)
        {
            return Enumerable.Range(startIndex, count).Select(i => CreateSingleValueProperty(propertyObject, i.ToString(NumberFormatInfo.InvariantInfo), propertyType));
        }

        public IProperty CreateFromProperty(PropertyObject propertyObject, IProperty property, string name = null)
        {
            if (propertyObject == null)
                throw new ArgumentNullException(nameof(propertyObject));

            if (property == null)
                throw Exceptions.ArgumentNull(nameof(property));

            name ??= property.Name;

            return property switch
            {
                IListProperty listProperty => CloneListProperty(propertyObject, listProperty, name),
                IStructProperty structProperty => CloneStructProperty(propertyObject, structProperty, name),
                _ => CloneSingleValueProperty(propertyObject, (ISingleValueProperty)property, name),
            };
        }

        private IProperty CloneListProperty(PropertyObject propertyObject, IListProperty listProperty, string name)
        {
            // List elements are renamed to their position offset by ListStartIndex, the names the
            // new list property accepts for its elements.
            var clonedChildren = listProperty.Select((p, i) => CreateFromProperty(propertyObject, p, (i + listProperty.ListStartIndex).ToString(NumberFormatInfo.InvariantInfo)));
            return CreateListProperty(propertyObject, name, listProperty.Type, clonedChildren, listProperty.GetDefaultElementCount(), listProperty.ListStartIndex);
        }

        private IProperty CloneStructProperty(PropertyObject propertyObject, IStructProperty structProperty, string name)
        {
            var clonedChildren = structProperty.Select((p, _) => CreateFromProperty(propertyObject, p));
            return CreateStructProperty(propertyObject, name, structProperty.Type, clonedChildren);
        }

        private static IProperty CloneSingleValueProperty(PropertyObject propertyObject, ISingleValueProperty singleValueProperty, string name)
        {
            // A default source value is not copied. A fresh property without an explicit value is
            // created instead, so the clone still counts as default.
            var clonedProperty = singleValueProperty.IsDefault() ?
                CreateSingleValueProperty(propertyObject, name, singleValueProperty.Type) :
                CreateSingleValueProperty(propertyObject, name, singleValueProperty.Type, CloneValue(singleValueProperty.Value));

            clonedProperty.IsEnabled = singleValueProperty.IsEnabled;
            return clonedProperty;
        }

        private static object CloneValue(object value, bool ignoreUnsupported = false)
        {
            switch (value)
            {
                case null:
                    return null;

                case string _:
                    return value;

                case ICloneable cloneableObject:
                    return cloneableObject.Clone();

                case ValueType _:
                    return value;
            }

            return ignoreUnsupported ? null : throw Exceptions.NotSupported($"Unable to clone value of Type '{value.GetType()}'.");
        }

        [Obsolete("This method will be moved sooner. Only scenario is for the older version.")]
        public PropertyObject CreatePropertyObject(IDictionary<string, object> objectInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));

            return CreatePropertyObjectImpl(objectInfo);
        }

        private PropertyObject CreatePropertyObjectImpl(IDictionary<string, object> objectInfo)
        {
            var (type, subType) = GetTypeInfo(objectInfo);
            var name = GetString(objectInfo, "Name", true) ?? GetDefaultName();

            var propertyObject = CreatePropertyObject(type, subType, name);

            // A missing or empty "UniqueId" gives Guid.Empty. A value that cannot be read as a
            // Guid throws.
            propertyObject.UniqueId = GetId(objectInfo, "UniqueId");

            SetProperties(propertyObject, objectInfo);

            // "GraphicalObjects" is read only when "Children" is absent. A single dictionary is
            // accepted as one child. Entries in a list that are not dictionaries are skipped, and
            // any other shape is ignored.
            if (objectInfo.TryGetValue("Children", out var children) || objectInfo.TryGetValue("GraphicalObjects", out children))
            {
                if (children is IList childrenList)
                    propertyObject.Children.AddRange(EnumeratePropertyObjects(childrenList));
                else if (children is IDictionary<string, object> childrenDictionary)
                    propertyObject.Children.Add(CreatePropertyObjectImpl(childrenDictionary));
                else
                    return propertyObject;
            }

            return propertyObject;
        }

        private IEnumerable<PropertyObject> EnumeratePropertyObjects(IEnumerable objects)
        {
            return objects.OfType<IDictionary<string, object>>().Select(CreatePropertyObjectImpl);
        }

        private static (ObjectType, string) GetTypeInfo(IDictionary<string, object> objectInfo)
        {
            var typeString = GetString(objectInfo, "Type", false);
            string subType = null;
            if (objectInfo.TryGetValue("SubType", out var subTypeObj))
                subType = subTypeObj.ToString();

            // A type string that is not an ObjectType, on an entry without a SubType, is read as a
            // graphic object whose subtype is that string. If a SubType is present and the type
            // does not parse, type is left at the enum's default value.
            if (!typeString.TryParseToEnum(out ObjectType type))
            {
                if (subType == null)
                {
                    type = ObjectType.GraphicObject;
                    subType = typeString;
                }
            }

            return (type, subType);
        }

        private static T? GetEnum<T>(IDictionary<string, object> dictionary, string key, bool ignoreError) where T : struct
        {
            var value = dictionary.TryGetValue(key, out var val) ? val : null;
            return PrimitiveValueConverter.TryConvert<T>(value, out var enumValue)
                ? enumValue
                : ignoreError
                    ? null
                    : throw Exceptions.InvalidFormat($"The object must have valid '{key}'.");
        }

        private static string GetString(IDictionary<string, object> dictionary, string key, bool ignoreError)
        {
            if (!dictionary.TryGetValue(key, out var val))
                return ignoreError ? null : throw Exceptions.InvalidFormat($"The object must have valid '{key}'.");

            if (val is not string str)
                return ignoreError ? null : throw Exceptions.InvalidFormat($"The '{key}' must be string.");

            return !string.IsNullOrEmpty(str) ? str : ignoreError ? null : throw Exceptions.InvalidFormat($"The '{key}' cannot be null or empty.");
        }

        private static Guid GetId(IDictionary<string, object> dictionary, string key)
        {
            if (!dictionary.TryGetValue(key, out var val))
                return Guid.Empty;

            if (PrimitiveValueConverter.IsEmpty(val))
                return Guid.Empty;

            if (PrimitiveValueConverter.TryConvert(val, out Guid id))
                return id;

            throw Exceptions.InvalidFormat("Value for ID is not in the expected format.");
        }

        private void SetProperties(PropertyObject propertyObject, IDictionary<string, object> objectInfo)
        {
            if (!objectInfo.TryGetValue("Properties", out var propertiesObj))
                return;

            // "Properties" may be absent; if it is present, it must be a list. Entries that are
            // not dictionaries are skipped.
            if (propertiesObj is not IList propertiesList)
                throw Exceptions.InvalidFormat("Value for Properties must be an array.");

            propertiesList.OfType<IDictionary<string, object>>()
                .ForEach(propertyInfo =>
                {
                    SetProperty(propertyObject, propertyInfo, null);
                });
        }

        private void SetProperty(PropertyObject propertyObject, IDictionary<string, object> propertyInfo, IProperty parentProperty)
        {
            // An empty entry is ignored. Otherwise "Name" is required and must be a non-empty
            // string, and a name with no matching property is silently skipped.
            if (propertyInfo.Count == 0)
                return;

            var name = GetString(propertyInfo, "Name", false);

            // Nested entries are looked up in the parent struct or list. For list elements the
            // name is the element's position text.
            var property = parentProperty is IPropertyCollection collection ? collection.GetDirectProperty(name) : propertyObject.Properties.GetDirectProperty(name);
            if (property == null)
                return;

            switch (property)
            {
                case ISingleValueProperty singleValueProperty:
                    SetSingleValuePropertyValue(singleValueProperty, propertyInfo);
                    break;

                case IStructProperty _:
                case IListProperty _:
                    SetMultiPropertyValue(propertyObject, property, propertyInfo);
                    break;

                default:
                    throw Exceptions.NotSupported("PropertyType is not supported.");
            }
        }

        private void SetSingleValuePropertyValue(ISingleValueProperty property, IDictionary<string, object> propertyInfo)
        {
            // Without a "Value" key, the property keeps its current value.
            if (!propertyInfo.TryGetValue("Value", out var valueObj))
                return;

            (property as IPropertyInternal)?.SetValueInternal(ConvertTo(property.Type, valueObj));
        }

        private object ConvertTo(string type, object value)
        {
            // Null and DBNull both clear the value.
            if (value == null || value == DBNull.Value)
                return null;

            var result = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(type, _enumDefinitionStore, value);

            // A type that is neither primitive nor enum is handled by the predefined-type
            // conversion.
            if (result.PrimitiveType is null)
                return ConvertToPredefinedType(type, value);

            if (result.IsConverted)
                return result.ConvertedValue;

            // When a value of a primitive declared type cannot be converted, it is tried as a
            // binding dictionary. If that yields nothing, the raw value is stored unchanged.
            return ConvertToBindingValue(value, result.PrimitiveType.Value) ?? value;
        }

        [ExcludeFromCodeCoverage]
        private static object ConvertToPredefinedType(string type, object value)
        {
            if (type == "Points")
                return value;

            throw Exceptions.NotSupported($"Converting from {value.GetType()} to '{type}' is not implemented.");
        }

        private static BindingValue ConvertToBindingValue(object value, PrimitiveType primitiveType)
        {
            // A value that is itself a primitive but failed conversion is not treated as a
            // binding, so the caller keeps it raw.
            if (PrimitiveValueConverter.ToPrimitiveType(value.GetType()) != null)
                return null;

            if (value is not IDictionary<string, object> dictionary)
                throw Exceptions.InvalidFormat("Invalid format for the value. If the binding is set, a dictionary is expected with BindingType.");

            // A missing or invalid BindingType, or empty BindingText, means no binding is created.
            // BindingMode defaults to OneWay, and a converter id of Guid.Empty is passed as null.
            var bindingType = GetEnum<BindingType>(dictionary, "BindingType", true);
            if (bindingType is null)
                return null;

            var bindingText = GetString(dictionary, "BindingText", true);
            if (string.IsNullOrEmpty(bindingText))
                return null;

            var bindingMode = GetEnum<BindingMode>(dictionary, "BindingMode", true) ?? BindingMode.OneWay;
            var converterName = GetString(dictionary, "ConverterName", true);
            var converterId = GetId(dictionary, "ConverterId");

            var fallbackValue = dictionary.GetValueOrDefault("FallbackValue");
            if (fallbackValue != null)
                fallbackValue = PrimitiveValueConverter.TryConvert(primitiveType, fallbackValue);

            return new BindingValue(bindingType.Value, bindingText, bindingMode, converterName, converterId != Guid.Empty ? converterId : null, fallbackValue, true);
        }

        private void SetMultiPropertyValue(PropertyObject propertyObject, IProperty property, IDictionary<string, object> propertyInfo)
        {
            IList valueList = null;
            if (propertyInfo.TryGetValue("Value", out var value) && value != null)
            {
                valueList = value as IList;
                // A non-null value for a struct or list must be a list of child entries.
                if (valueList == null)
                    throw Exceptions.InvalidFormat("Struct value must be a collection of properties.");
            }

            // The list is resized before child values are applied, so element names like "3" exist
            // when the children are looked up. An explicit "Count" takes priority over the number
            // of supplied values.
            if (property is IListProperty listProperty)
                UpdateListElements(listProperty, propertyInfo, valueList?.Count);

            valueList?.OfType<IDictionary<string, object>>().ForEach(childPropertyInfo => { SetProperty(propertyObject, childPropertyInfo, property); });
        }

        private static void UpdateListElements(IListProperty listProperty, IDictionary<string, object> propertyInfo, int? listCount)
        {
            var newCount = GetListElementCount(propertyInfo);
            if (!newCount.HasValue)
            {
                if (!listCount.HasValue)
                    return;

                newCount = listCount;
            }

            if (newCount < listProperty.Count)
            {
                // Surplus elements are removed from the front of the list, not the end. For
                // example, with 5 elements and a target count of 3, elements 0 and 1 are dropped
                // and the last three are kept. Incoming child values are then matched to the
                // remaining elements by name.
                listProperty.RemoveRange(0, listProperty.Count - newCount.Value);
            }
            else if (newCount > listProperty.Count)
            {
                // Missing elements are inserted at the front (position 0), unlike
                // CopyListPropertyValue, which appends at the end. Any change to this direction
                // also changes which existing elements the imported values land on.
                listProperty.Insert(0, newCount.Value - listProperty.Count);
            }
        }

        private static int? GetListElementCount(IDictionary<string, object> propertyInfo)
        {
            if (!propertyInfo.TryGetValue("Count", out var valueObj))
                return null;

            // A count of zero is accepted. A negative count or a non-numeric value throws.
            if (PrimitiveValueConverter.TryConvert(valueObj, out int count) && count >= 0)
                return count;

            throw Exceptions.InvalidFormat("List Count must be a positive number or zero.");
        }

        public PropertyObject CreateCopy(PropertyObject propertyObject, CopyOptions copyOptions = default)
        {
            if (propertyObject == null)
                throw Exceptions.ArgumentNull(nameof(propertyObject));

            // The clone is built fresh from definitions and then filled in. Unless one of the id
            // options is set, its UniqueId is whatever the new object was constructed with.
            // AssignNewId takes precedence over RetainCurrentId.
            var clone = CreatePropertyObject(propertyObject.Type, propertyObject.SubType, propertyObject.Name);
            if (copyOptions.AssignNewId)
            {
                clone.UniqueId = Guid.NewGuid();
            }
            else if (copyOptions.RetainCurrentId)
            {
                clone.UniqueId = propertyObject.UniqueId;
            }

            CopyClrProperties(propertyObject, clone);

            propertyObject
                .EnumerateAllProperties()
                .ForEach(source =>
                {
                    // Properties are matched by full name, so every source property must exist in
                    // the clone. The clone has the same type and subtype, so it is built from the
                    // same definitions.
                    var target = clone.GetProperty(source.FullName);
                    CopyPropertyValue(source, target);
                });

            // Children are copied recursively with the same options, so AssignNewId gives every
            // descendant a fresh id too.
            clone.Children.AddRange(propertyObject.Children.Select(c => CreateCopy(c, copyOptions)));
            return clone;
        }

        private void CopyClrProperties(PropertyObject source, PropertyObject target)
        {
            var type = source.GetType();
            var propertyToCopy = ClrPropertyAccessor.GetPropertiesToSerialize(type);
            var accessor = ClrPropertyAccessor.CreateAccessor(type);
            var propertyNames = propertyToCopy.Select(p => p.PropertyName).ToArray();

            foreach (var propertyName in propertyNames)
            {
                var value = accessor.GetValue(source, propertyName, false);
                if (value != null)
                {
                    // Reference values that cannot be cloned come back as null and are skipped, so
                    // the target keeps whatever CreatePropertyObject gave it instead of being set
                    // to null. A null source value, however, is written through as null.
                    value = CloneValue(value, true);
                    if (value == null)
                        continue;
                }

                accessor.SetValue(target, propertyName, value, false);
            }
        }

        public void CopyPropertyValue(PropertyObject source, PropertyObject target, string sourcePropertyName, string targetPropertyName = null)
        {
            if (source is null)
                throw new ArgumentNullException(nameof(source));

            if (target is null)
                throw new ArgumentNullException(nameof(target));

            if (string.IsNullOrEmpty(sourcePropertyName))
                throw new ArgumentNullException(nameof(sourcePropertyName));

            var sourceProperty = source.GetProperty(sourcePropertyName);
            // A name that does not resolve on either side makes this a no-op rather than an error.
            if (sourceProperty == null)
                return;

            var targetProperty = target.GetProperty(targetPropertyName ?? sourcePropertyName);
            if (targetProperty == null)
                return;

            CopyPropertyValue(sourceProperty, targetProperty);
        }

        private void CopyPropertyValue(IProperty source, IProperty target)
        {
            if (source is ISingleValueProperty singleValue && target is ISingleValueProperty singleValueTarget)
            {
                CopyAndSetValueFromProperty(singleValue, singleValueTarget);
                return;
            }

            if (source is IListProperty listProperty && target is IListProperty listPropertyTarget)
            {
                CopyListPropertyValue(listProperty, listPropertyTarget);
                return;
            }

            if (source is IPropertyCollection propertyCollection && target is IPropertyCollection propertyCollectionTarget)
            {
                // Struct children are paired by position and not by name. This loop relies on the
                // source and target having the same layout; a source with fewer children would
                // make the indexer fail.
                for (var i = 0; i < propertyCollectionTarget.Count; i++)
                {
                    CopyPropertyValue(propertyCollection[i], propertyCollectionTarget[i]);
                }

                return;
            }

            // Mixing single, list and struct properties between source and target is rejected.
            throw new InvalidOperationException("Source and Target type are not matching");
        }

        private void CopyListPropertyValue(IListProperty source, IListProperty target)
        {
            var difference = source.Count - target.Count;
            if (difference > 0)
                target.Insert(target.Count, difference);
            else if (difference < 0)
                target.RemoveRange(0, -difference);

            for (var i = 0; i < target.Count; i++)
            {
                IProperty sourceProperty = source[i];
                IProperty targetProperty = target[i];

                CopyPropertyValue(sourceProperty, targetProperty);
            }
        }

        private void CopyAndSetValueFromProperty(ISingleValueProperty sourceProperty, ISingleValueProperty targetProperty)
        {
            targetProperty.IsEnabled = sourceProperty.IsEnabled;

            // The write is skipped only when both sides are still at their default. This keeps the
            // target in the default state instead of turning the default into an explicit value.
            // If either side is non-default, the cloned source value is written.
            if (!(sourceProperty.IsDefault() && targetProperty.IsDefault()))
            {
                (targetProperty as IPropertyInternal)?.SetValueInternal(CloneValue(sourceProperty.GetValue()));
            }
        }

        private static ISingleValueProperty CreateSingleValueProperty(PropertyObject propertyObject, string propertyName, string propertyType)
        {
            return new SingleValueProperty(propertyObject, propertyName, propertyType);
        }

        private static ISingleValueProperty CreateSingleValueProperty(PropertyObject propertyObject, string propertyName, string propertyType, object value)
        {
            return new SingleValueProperty(propertyObject, propertyName, propertyType, value);
        }

        private static IStructProperty CreateStructProperty(PropertyObject propertyObject, string name, string type, IEnumerable<IProperty> children)
        {
            return new StructProperty(propertyObject, name, type, children);
        }

        private static IListProperty CreateListProperty(PropertyObject propertyObject, string name, string type, IEnumerable<IProperty> children, int defaultCount, int startIndex)
        {
            return new ListProperty(propertyObject, name, type, children, defaultCount, startIndex);
        }

        private bool IsSingleValueType(string propertyType)
        {
            // Predefined types and known enum types count as single values; any other type is a
            // struct.
            return PropertyTypes.IsPredefinedType(propertyType) || _enumDefinitionStore.GetEnumDefinition(propertyType) != null;
        }

        private static string GetDefaultName()
        {
            return string.Empty;
        }
    }
}
