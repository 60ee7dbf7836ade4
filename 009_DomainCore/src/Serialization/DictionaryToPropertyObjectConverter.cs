/*
 * Builds PropertyObject trees from loosely typed dictionaries, such as parsed JSON, where each
 * dictionary holds a "Type", an optional "SubType" and keyed values. ConvertToPropertyObject can
 * first rewrite the type keys through ApplyOptions. ConvertToPropertyObjectImpl then creates the
 * object through the factory and sends every other key either to a CLR property, found through
 * ClrPropertyAccessor serialization info, or to an entry in the object's property collection. CLR
 * values pass through ConvertValue, TryConvertToType and the default converter chain, which
 * recurse for nested objects, lists and dictionaries. Property-collection values go through
 * SetProperty, which dispatches on single, struct and list properties, and Children lists are
 * converted recursively, in parallel when large enough.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Serialization
{
    internal class DictionaryToPropertyObjectConverter
    {
        private readonly IPropertyObjectFactory _factory;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        private readonly PropertyObjectConverterOptions _options;
        /// <summary>
        /// Lists with at least this many child dictionaries are converted with Parallel.For; for
        /// example, 4 items run sequentially and 5 run in parallel.
        /// </summary>
        private const int MinCountForParallelExecution = 5;
        private static readonly Type PropertyObjectType = typeof(PropertyObject);
        private static readonly Type EnumerablePropertyObjectType = typeof(IEnumerable<PropertyObject>);
        /// <summary>
        /// Maps Guid, DateTime, DateTimeOffset, TimeSpan and Version to string parsers used by
        /// TryConvertFromString; a parser that returns null marks the string as not convertible.
        /// </summary>
        private static readonly Dictionary<Type, Func<string, object>> ParserFunctions = CreateParseFunctions();

        /// <summary>
        /// The factory and enum definition store are required; options may be null, in which case
        /// only the static SerializationConverters registry supplies property-type converters.
        /// </summary>
        public DictionaryToPropertyObjectConverter(IPropertyObjectFactory factory, IEnumDefinitionStore enumDefinitionStore, PropertyObjectConverterOptions options = null)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
            _options = options;
        }

        public PropertyObject ConvertToPropertyObject(IDictionary<string, object> objInfo, PropertyObjectDeserializationOptions options = null, bool isChildObject = false)
        {
            if (objInfo == null)
            {
                throw new ArgumentNullException(nameof(objInfo));
            }

            // Options rewrite the Type/SubType keys of the top-level dictionary, and of children
            // only when UseSameOptionsForChildren is set; the options object itself is still
            // passed down, so GenerateUniqueId reaches children either way.
            if (options != null && (!isChildObject || options.UseSameOptionsForChildren))
            {
                ApplyOptions(objInfo, options);
            }

            return ConvertToPropertyObjectImpl(objInfo, options);
        }

        PropertyObject ConvertToPropertyObjectImpl(IDictionary<string, object> objInfo, PropertyObjectDeserializationOptions options = null)
        {
            // can not use ConstructorProvider directly as it will not check ports and properties of element
            var (objType, objSubType) = ReadTypeSubType(objInfo);
            // The concrete CLR type comes from the factory, so the accessor and the serialization
            // lookups below use the created object's runtime type rather than anything named in
            // the dictionary.
            var obj = _factory.CreatePropertyObject(objType, objSubType);
            var objTypeToConvert = obj.GetType();
            var clrPropertyWriter = ClrPropertyAccessor.CreateAccessor(objTypeToConvert);
            // For AlarmSummary objects the Columns key is held back during the loop and later
            // applied to the property collection, never to a CLR property, because older data
            // stored it as a list.
            var isColumnsInAlarmSummaryObject = objSubType == "AlarmSummary";
            object columns = null;
            foreach (var item in objInfo)
            {
                switch (item.Key)
                {
                    // UniqueId must be a Guid-parsable string; Guid.Parse throws FormatException
                    // otherwise.
                    case "UniqueId":
                        if (item.Value != null)
                            obj.UniqueId = Guid.Parse(item.Value.ToString());
                        break;
                    case "Name":
                        // A null Name is skipped, like UniqueId and
                        // Children.
                        if (item.Value != null)
                            obj.Name = item.Value.ToString();
                        break;
                    case "Children":
                        if (item.Value != null)
                            AddPropertyObjects(obj.Children, item.Value, options, true);
                        break;
                    default:
                        // Check to avoid property cast exception while deserializing
                        // For older projects column in alarm summary was set as list
                        if (isColumnsInAlarmSummaryObject && item.Key.Equals("Columns", StringComparison.Ordinal))
                        {
                            columns = item.Value;
                            break;
                        }
                        // Keys that map to a CLR property through its serialization info are
                        // converted by type; any other key is looked up by name in the object's
                        // property collection.
                        var propertyInfo = ClrPropertyAccessor.GetPropertySerializationInfo(objTypeToConvert, item.Key);
                        if (propertyInfo != null)
                        {
                            SetClrProperty(obj, clrPropertyWriter, propertyInfo.PropertyName, propertyInfo.PropertyType, item.Value);
                        }
                        else
                        {
                            FindAndSetProperty(obj.Properties, item.Key, item.Value);
                        }
                        break;
                }

            }

            // Columns is set only after every other key has been applied, wherever it appeared in
            // the dictionary.
            if (columns != null)
            {
                FindAndSetProperty(obj.Properties, "Columns", columns);
            }

            // A new id is generated only when none was read, or Guid.Empty was read, and the
            // options ask for one; with null options nothing is generated.
            if (obj.UniqueId == Guid.Empty && options?.GenerateUniqueId == true)
            {
                obj.UniqueId = Guid.NewGuid();
            }            
            
            return obj;
        }

        /// <summary>
        /// Mutates the caller's dictionary in place. TypeName fills Type only when it is missing,
        /// null or empty, unless ChangeType is set, in which case it always overwrites; SubTypeName
        /// only ever fills a missing or empty SubType. Example: {Type:"A"} with TypeName "B" stays
        /// "A", but becomes "B" with ChangeType.
        /// </summary>
        static void ApplyOptions(IDictionary<string, object> objInfo, PropertyObjectDeserializationOptions options)
        {
            if (!string.IsNullOrEmpty(options.TypeName))
            {
                // missing case
                objInfo.TryGetValue("Type", out var existingTypeName);
                if (string.IsNullOrEmpty(existingTypeName?.ToString()))
                {
                    objInfo["Type"] = options.TypeName;
                }
            }

            if (!string.IsNullOrEmpty(options.TypeName) && options.ChangeType)
            {
                // replace/change case
                objInfo["Type"] = options.TypeName;
            }

            if (!string.IsNullOrEmpty(options.SubTypeName))
            {
                objInfo.TryGetValue("SubType", out var existingSubTypeName);
                if (string.IsNullOrEmpty(existingSubTypeName?.ToString()))
                {
                    objInfo["SubType"] = options.SubTypeName;
                }
            }
        }

        /// <summary>
        /// Converts each dictionary in the list into a PropertyObject and appends the results to
        /// targetCollection in source order; a value that is not an IList throws FormatException.
        /// </summary>
        void AddPropertyObjects(IList targetCollection, object value, PropertyObjectDeserializationOptions options = null, bool isChildObject = false)
        {
            if (!(value is IList list)) throw new FormatException("Invalid format.");

            // avoid parallel execution if there are less objects to convert
            // Conversion in parallel to reduce the utility loading delay
            if (list.Count >= MinCountForParallelExecution)
            {
                // Results are written by index into a preallocated array, so the parallel
                // conversion keeps source order before the single AddRange.
                PropertyObject[] children = new PropertyObject[list.Count];

                Parallel.For(0, list.Count, idx =>
                {
                    var item = (IDictionary<string, object>)list[idx];
                    var child = ConvertToPropertyObject(item, options, isChildObject);
                    children[idx] = child;
                }); 
                
                targetCollection.AddRange(children);
                return;
            }

            // Below the threshold, items are converted one after another in list order.
            var propertyObjects = list.Cast<Dictionary<string, object>>()
                .Select(x => ConvertToPropertyObject(x, options, isChildObject));
            targetCollection.AddRange(propertyObjects);
        }

        /// <summary>
        /// Type is required; its absence or a non-string value throws InvalidDataException. Type
        /// text that parses as ObjectType is used directly with SubType unchanged. Otherwise a
        /// ScriptBlockType name becomes a Block with subtype "Type.SubType" (Type "X" and SubType
        /// "Y" give "X.Y"), and any other text becomes a GalaxyObject whose subtype is the Type
        /// text, dropping the stored SubType.
        /// </summary>
        static (ObjectType objType, string objSubType) ReadTypeSubType(IDictionary<string, object> objInfo)
        {
            if (!TryGetAs(objInfo, "Type", out string objType))
            {
                throw new InvalidDataException("Unable to read the type information.");
            }
            TryGetAs(objInfo, "SubType", out string objSubType);
            if (objType.TryParseToEnum(out ObjectType objTypeVal))
            {
                return (objTypeVal, objSubType);
            }

            if (objType.TryParseToEnum(out ScriptBlockType objSubTypeVal))
            {
                // this branch is for very old projects that have deprecated subtypes of "ScriptBlock" type
                objTypeVal = ObjectType.Block;
                objSubType = $"{objType}.{objSubType}";
            }
            else
            {
                objSubType = objType;
                objTypeVal = ObjectType.GalaxyObject;
            }

            return (objTypeVal, objSubType);
        }

        /// <summary>
        /// Writes only when ConvertValue reports hasValue; false means either a null could not go
        /// into a non-nullable value type or an existing collection was filled in place, so no
        /// reassignment is needed.
        /// </summary>
        void SetClrProperty(object instance, ClrPropertyAccessor clrPropertyWriter, string propertyName, Type propertyType, object value)
        {
            (bool hasValue, object result) = ConvertValue(instance, clrPropertyWriter, propertyName, propertyType, value);
            if (hasValue)
            {
                clrPropertyWriter.SetValue(instance, propertyName, result);
            }
        }

        (bool hasValue, object result) ConvertValue(object instance, ClrPropertyAccessor clrPropertyWriter, string propertyName, Type propertyType, object value)
        {
            // Returns hasValue plus the converted value, with checks in this order: null, single
            // PropertyObject, PropertyObject collection, primitive/enum/string/registered
            // conversion, then the default converter. Nullable<T> is reduced to T first, so the
            // later checks see the underlying type.
            var isNullable = propertyType.TryIsNullableType(out var nulllableUnderlyingType);
            if (isNullable)
            {
                // we no longer need the Nullable logic
                propertyType = nulllableUnderlyingType;
            }

            // A null is assignable only to nullable or reference types; for a plain value type
            // hasValue is false and the property keeps its current value.
            if (value == null)
            {
                return (isNullable || !propertyType.IsValueType, null);
            }

            // Nested objects are built without deserialization options; a PropertyObject-typed
            // property whose value is not a dictionary falls through to the later checks.
            if (PropertyObjectType.IsAssignableFrom(propertyType))
            {
                if (value is IDictionary<string, object> objByDictionary)
                    return (true, ConvertToPropertyObjectImpl(objByDictionary));
            }

            // An existing list is filled in place and hasValue is false; only when the getter
            // returns no IList is a new List<PropertyObject> created and reported for assignment.
            if (EnumerablePropertyObjectType.IsAssignableFrom(propertyType))
            {
                var isNewPropertyType = false;
                var items = clrPropertyWriter.GetValue(instance, propertyName, false) as IList;
                if (items == null)
                {
                    items = new List<PropertyObject>();
                    isNewPropertyType = true;
                }
                AddPropertyObjects(items, value);
                return (isNewPropertyType, items);
            }

            // The current value is passed so converters and the collection and dictionary paths
            // can update an existing instance.
            var existingValue = clrPropertyWriter.GetValue(instance, propertyName, false);
            if (TryConvertToType(propertyType, value, existingValue, out var result))
            {
                return (true, result);
            }

            return ConvertValueUsingDefaultConverter(instance, propertyType, propertyName, value, existingValue);
        }

        (bool hasValue, object result) ConvertValueUsingDefaultConverter(object instance, Type propertyTye, string propertyName, object value, object existingValue)
        {
            // For an IEnumerable target the source must be enumerable: a dictionary source is
            // merged into a dictionary, and other sources are appended to the existing list, whose
            // element type comes from GetItemType. hasValue is false because that list is modified
            // in place.
            if (typeof(IEnumerable).IsAssignableFrom(propertyTye))
            {
                if (!(value is IEnumerable sourceList))
                {
                    throw new NotSupportedException("Unsupported array format. Use custom converter.");
                }
                if (sourceList is IDictionary sourceDictionary)
                {
                    return CopyValuesToDictionary(sourceDictionary, existingValue, propertyTye);
                }
                var existingList = existingValue as IList;
                if (existingList == null)
                {
                    throw new NotSupportedException("Collection must be initialized to add elements. Use custom converter.");
                }
                var itemType = GetItemType(existingValue.GetType());
                if (itemType == null)
                {
                    throw new NotSupportedException("Collection must be generic to add elements. Use custom converter.");
                }
                existingList.AddRange(ConvertToTargetEnumerable(itemType, sourceList));

                return (false, existingList);
            }
            // A non-abstract target type given a dictionary is instantiated and filled property by
            // property via ConvertToComplexObject; anything else throws NotSupportedException
            // naming the property and both types.
            if (!propertyTye.IsAbstract && value is IDictionary<string, object> objByDictionary)
            {
                return (true, ConvertToComplexObject(propertyTye, objByDictionary));
            }
            throw new NotSupportedException($"Setting clr property '{propertyName}' failed for type '{instance.GetType()}'.\nUnable to convert value from {value.GetType()} to {propertyTye}. Use custom converter.");
        }

        /// <summary>
        /// Creates the target with Activator when the property is null and reports it for
        /// assignment; otherwise merges into the existing instance. Source keys overwrite matching
        /// target keys, and other target keys stay.
        /// </summary>
        static (bool hasValue, object result) CopyValuesToDictionary(IDictionary sourceDictionary, object existingValue, Type propertyType)
        {
            IDictionary targetDictionary;
            var isNewPropertyType = false;
            if (existingValue == null)
            {
                isNewPropertyType = true;
                targetDictionary = Activator.CreateInstance(propertyType) as IDictionary;
            }
            else
            {
                targetDictionary = existingValue as IDictionary;
            }
            if (targetDictionary == null)
            {
                throw new NotSupportedException("PropertyType is not dictionary.");
            }
            foreach (var item in sourceDictionary.Keys)
            {
                targetDictionary[item] = sourceDictionary[item];
            }

            return (isNewPropertyType, targetDictionary);
        }

        /// <summary>
        /// Walks the type and its base types and returns the first generic argument of the first
        /// generic type found: List&lt;int&gt; gives int, and a non-generic class deriving from
        /// List&lt;string&gt; gives string. Returns null when no type in the chain is generic.
        /// </summary>
        static Type GetItemType(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType)
                {
                    return type.GetGenericArguments().First();
                }
            }
            return null;
        }

        /// <summary>
        /// Converts each element lazily: dictionaries become complex objects of targetType, and
        /// other values go through TryConvertToType with no existing value. The first unconvertible
        /// element throws when enumeration reaches it.
        /// </summary>
        IEnumerable ConvertToTargetEnumerable(Type targetType, IEnumerable sourceList)
        {
            foreach (var item in sourceList)
            {
                if (item is IDictionary<string, object> objByDictionary)
                {
                    yield return ConvertToComplexObject(targetType, objByDictionary);
                    continue;
                }
                if (TryConvertToType(targetType, item, null, out var result))
                {
                    yield return result;
                    continue;
                }
                throw new NotSupportedException("Collection element not supported. Use custom converter.");
            }
        }

        /// <summary>
        /// Requires a parameterless constructor on targetType for Activator.CreateInstance. Keys
        /// without a serialization mapping on targetType are ignored, unlike on the top-level
        /// object, where they go to the property collection.
        /// </summary>
        object ConvertToComplexObject(Type targetType, IDictionary<string, object> objInfo)
        {
            var obj = Activator.CreateInstance(targetType);
            var clrPropertyWriter = ClrPropertyAccessor.CreateAccessor(targetType);
            foreach (var item in objInfo)
            {
                var propertyInfo = ClrPropertyAccessor.GetPropertySerializationInfo(targetType, item.Key);
                if (propertyInfo != null)
                {
                    SetClrProperty(obj, clrPropertyWriter, propertyInfo.PropertyName, propertyInfo.PropertyType, item.Value);
                }

            }
            return obj;
        }

        /// <summary>
        /// If GetProperty yields null, SetProperty's switch falls to its default case and the value
        /// is ignored.
        /// </summary>
        void FindAndSetProperty(IPropertyCollection parentCollection, string propertyName, object value)
        {
            var property = parentCollection.GetProperty(propertyName);
            SetProperty(property, value);
        }

        void SetProperty(IProperty property, object value)
        {
            // Cases are tested in order, so a property implementing several of these interfaces is
            // handled by the first match; other property kinds are left unchanged.
            switch (property)
            {
                case ISingleValueProperty singleValueProperty:
                    SetSingleValueProperty(singleValueProperty, value);
                    break;
                case IStructProperty structProperty:
                    SetStructProperty(structProperty, value);
                    break;
                case IListProperty listProperty:
                    SetListProperty(listProperty, value);
                    break;
                default:
                    break;
            }
        }

        void SetSingleValueProperty(ISingleValueProperty property, object value)
        {
            // The value is stored only through IPropertyInternal.SetValueInternal; a property not
            // implementing it is not assigned, although IsEnabled may already have been set during
            // conversion.
            var propValue = ConvertToSinglePropertyValue(property, value);

            (property as IPropertyInternal)?.SetValueInternal(propValue);
        }

        /// <summary>
        /// For single value store - POCO, BindingValue or Resource Value
        /// </summary>
        object ConvertToSinglePropertyValue(ISingleValueProperty property, object value)
        {
            if (value == null)
            {
                // no need to try to convert it
                // for BindingValue or Resource Value as well as
                // primitive set to default type value
                return null;
            }

            // A two-element list whose first item is a bool is read as [enabled, value]; for
            // example, [false, 42] sets IsEnabled to false and converts 42. Lists of other
            // lengths, or with a non-bool first item, are converted as they are.
            if (value is IList<object> valueAsCollection && valueAsCollection.Count == 2)
            {
                // Extract property HmiEnable status when value is an object
                if (valueAsCollection[0] is bool isEnabled)
                {
                    property.IsEnabled = isEnabled;
                    value = valueAsCollection[1];
                }
            }

            // Convert values as per property type      
            var valueConversionResult = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(property.Type, _enumDefinitionStore, value);
            // A non-null PrimitiveType means property.Type named a primitive or enum; a value that
            // did not convert may still be a binding or resource dictionary.
            if (valueConversionResult.PrimitiveType != null)
            {
                if (valueConversionResult.IsConverted)
                {
                    return valueConversionResult.ConvertedValue;
                }
                if (TryConvertToBindingValue(value, valueConversionResult.PrimitiveType.Value) is BindingValue bindingValue)
                {
                    return bindingValue;
                }

                if (TryCovertResourceValue(value) is ResourceValue resVal)
                {
                    return resVal;
                }

                // As a last resort the raw value is kept if its own CLR type maps to some
                // primitive type, even one different from the property's.
                if (value.GetType().ToPrimitiveType() == null) // Check proper conversion for other primitive types. (e.g. "ItemDisplayName" tyoe is DateTime etc.)
                {
                    throw new FormatException($"Value for '{property.FullName}' must be '{valueConversionResult.PrimitiveType}' or 'BindingValue' or 'ResourceValue'.");
                }
                return value;
            }

            // check if value set by converter and use it to set value
            var deserializer = _options?.GetPropertyTypeDeserializationConverter(property.Type)
                ?? SerializationConverters.GetDeserializationPropertyValueConverter(property.Type);

            if (deserializer?.CanCovert(property.Type) != true)
            {
                throw new FormatException($"Setting '{property.FullName}' failed. Unable to convert value from {value.GetType()} to {property.Type}.");
            }
            return deserializer.Covert(property.Type, value);
        }

        /// <summary>
        /// Returns null unless the value is a dictionary with a DisplayValue or Value key. Without
        /// a Type key the two-argument constructor is used; a Type that cannot convert to
        /// ResourceType also yields null, so the caller moves on.
        /// </summary>
        static ResourceValue TryCovertResourceValue(object value)
        {
            if (!(value is IDictionary<string, object> dictionary))
            {
                return null;
            }

            bool hasDisplayValue = dictionary.TryGetValue(nameof(ResourceValue.DisplayValue), out var displayValue);
            bool hasValue = dictionary.TryGetValue(nameof(ResourceValue.Value), out var resValue);
            if (!hasValue && !hasDisplayValue)
            {
                return null;
            }

            // No type mentioned these resource values are of static type.
            if (!dictionary.TryGetValue(nameof(ResourceValue.Type), out var type))
            {
                return new ResourceValue(displayValue.ConvertToString(), resValue);
            }

            if (type.TryConvert(out ResourceType resType))
            {
                return new ResourceValue(displayValue.ConvertToString(), resValue, resType);
            }
            return null;
        }

        /// <summary>
        /// Requires a BindingType convertible to the enum and a BindingText key holding a string or
        /// null; otherwise returns null. BindingMode defaults to OneWay when missing or
        /// unconvertible, an unparsable or empty ConverterId leaves the id null, and FallbackValue
        /// is converted to the property's primitive type.
        /// </summary>
        private static BindingValue TryConvertToBindingValue(object value, PrimitiveType primitiveType)
        {
            if (!(value is IDictionary<string, object> dictionary))
            {
                return null;
            }

            if (!dictionary.TryGetValue(nameof(BindingValue.BindingType), out var bindingType) || !bindingType.TryConvert(out BindingType bindingTypeValue))
            {
                return null;
            }

            if (!TryGetAs(dictionary, nameof(BindingValue.BindingText), out string bindingText))
            {
                return null;
            }

            var bindingMode = BindingMode.OneWay;
            if (dictionary.TryGetValue(nameof(BindingValue.BindingMode), out var bMode) && bMode.TryConvert(out BindingMode bindMode))
            {
                bindingMode = bindMode;
            }

            TryGetAs(dictionary, nameof(BindingValue.ConverterName), out string converterName);
            Guid? converterId = null;
            if (TryGetAs(dictionary, nameof(BindingValue.ConverterId), out string converterIdStr)
                && converterIdStr.TryConvert(out Guid guid)
                && guid != Guid.Empty)
            {
                converterId = guid;
            }
            var fallbackValue = dictionary.GetValueOrDefault(nameof(BindingValue.FallbackValue));
            if (fallbackValue != null)
            {
                fallbackValue = primitiveType.TryConvert(fallbackValue);
            }

            return new BindingValue(bindingTypeValue, bindingText, bindingMode, converterName, converterId, fallbackValue);
        }

        /// <summary>
        /// Null leaves the struct unchanged; each key is set on the member property of the same
        /// name, recursing through SetProperty for nested structs and lists.
        /// </summary>
        void SetStructProperty(IStructProperty property, object value)
        {
            if (value == null)
            {
                return;
            }

            if (!(value is IDictionary<string, object> valueAsDictionary))
            {
                throw new FormatException($"Invalid value for {property.FullName}. Value for IStructProperty must be convertible to IDictionary<string,object>.");
            }
            foreach (var item in valueAsDictionary)
            {
                FindAndSetProperty(property, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Resizes the list property to the persisted count, then sets every element from its
        /// counterpart by index. Example: 5 existing items and 3 values removes items 3 and 4,
        /// while 2 existing items and 5 values adds 3. An empty value list removes all items; null
        /// changes nothing.
        /// </summary>
        void SetListProperty(IListProperty property, object value)
        {
            if (value == null)
            {
                return;
            }

            if (!(value is IList<object> valueAsCollection))
            {
                throw new FormatException($"Invalid value for {property.FullName}. Value for IListProperty must be convertible to IList<object>.");
            }

            if (valueAsCollection.Count == 0)
            {
                if (property.Count > 0)
                {
                    // Cleanup existing states.
                    property.RemoveRange(0, property.Count);
                }
                return;
            }

            if (property.Count > valueAsCollection.Count)
            {
                // Remove additional items if persisted collection is bigger than default collection.
                property.RemoveRange(valueAsCollection.Count, property.Count - valueAsCollection.Count);
            }
            else if (property.Count < valueAsCollection.Count)
            {
                // Add additional items if persisted collection is smaller than default collection.
                var itemsToBeAdded = valueAsCollection.Count - property.Count;
                if (itemsToBeAdded != 0)
                    property.Add(itemsToBeAdded);
            }

            // Set values for add and default items.
            for (var i = 0; i < valueAsCollection.Count; i++)
            {
                SetProperty(property[i], valueAsCollection[i]);
            }
        }

        /// <summary>
        /// Enums are parsed from ToString by name or number, and Enum.Parse throws on unknown
        /// names. Primitive types succeed only with a non-null conversion, strings use
        /// TryConvertFromString, and other values need a registered value converter, which receives
        /// existingValue.
        /// </summary>
        static bool TryConvertToType(Type type, object value, object existingValue, out object result)
        {
            if (type.IsEnum)
            {
                result = Enum.Parse(type, value.ToString());
                return true;
            }
            PrimitiveType? primitiveType = type.ToPrimitiveType();
            if (primitiveType != null)
            {
                result = primitiveType.Value.TryConvert(value);
                return result != null;
            }
            if (value is string strValue)
            {
                return TryConvertFromString(type, strValue, out result);
            }
            var converter = SerializationConverters.GetDeserializationValueConverter(type);
            if (converter?.CanCovert(type) != true)
            {
                result = null;
                return false;
            }
            result = converter.Convert(type, value, existingValue);
            return true;
        }

        /// <summary>
        /// Tries the built-in parser table first, then a registered converter that supports string
        /// input; returns false when neither applies or the parser yields null.
        /// </summary>
        static bool TryConvertFromString(Type type, string strValue, out object result)
        {
            if (ParserFunctions.TryGetValue(type, out var parser))
            {
                result = parser(strValue);
                return result != null;
            }

            var converter = SerializationConverters.GetDeserializationValueConverter(type);
            if (converter?.CanCovertFromString(type) == true)
            {
                result = converter.CovertFromString(type, strValue);
                return true;
            }
            result = null;
            return false;
        }
        /// <summary>
        /// Each parser returns the boxed value, or null on failure; the TimeSpan entry returns the
        /// result of TryConvertToTimeSpan as is.
        /// </summary>
        private static Dictionary<Type, Func<string, object>> CreateParseFunctions()
        {
            return new Dictionary<Type, Func<string, object>>() {
                { typeof(Guid), str =>
                {
                    if (!str.TryParseToGuidFromDbString(out var guid))
                    {
                        return null;
                    }
                    return guid;
                } },
                { typeof(DateTime), str =>
                {
                    if(!str.TryParseToDateTime(out DateTime dt))
                    {
                        return null;
                    }
                    return dt;
                } },
                { typeof(DateTimeOffset), str =>
                {
                    if(!str.TryParseToDateTimeOffset(out DateTimeOffset dt))
                    {
                        return null;
                    }
                    return dt;
                } },
                { typeof(TimeSpan), str =>
                {
                    return str.TryConvertToTimeSpan();
                } },
                { typeof(Version), str =>
                {
                    if (!Version.TryParse(str, out var version))
                    {
                        return null;
                    }
                    return version;
                } },
            };
        }

        /// <summary>
        /// Returns true with a null value when the key holds null, true with the cast value when it
        /// holds a T, and false when the key is missing or holds another type, so callers treat an
        /// explicit null as found.
        /// </summary>
        static bool TryGetAs<T>(IDictionary<string, object> dictionary, string key, out T value) where T : class
        {
            if (dictionary.TryGetValue(key, out var typeInfo))
            {
                if (typeInfo == null)
                {
                    value = null;
                    return true;
                }
                if (typeInfo is T typeObj)
                {
                    value = typeObj;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }
}
