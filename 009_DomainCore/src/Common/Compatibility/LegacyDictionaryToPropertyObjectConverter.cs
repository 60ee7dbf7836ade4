/*
 * Builds a PropertyObject tree from nested legacy dictionaries. Each object dictionary is read for
 * its type, name, Properties list and children under "Children" or "GraphicalObjects", and
 * children are created recursively. Property entries are matched to the object's properties by
 * name, recursing through struct and list properties. Leaf values are converted to primitives,
 * enums or binding values before being stored. An optional custom converter may take over
 * initialization and any property write, and a clip-art path fix rewrites image paths for static
 * objects recognized as clip art.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.Common.Compatibility
{
	/// <summary>
	/// Converts a legacy dictionary to PropetyObject.
	/// </summary>
	internal class LegacyDictionaryToPropertyObjectConverter
	{
		/// <summary>
		/// Creates the empty object for a type/subtype/name; its property definitions are what
		/// incoming entries get matched against.
		/// </summary>
		private readonly IPropertyObjectFactory _propertyObjectFactory;
		/// <summary>
		/// Resolves enum definitions by property type name; used both in value conversion and to
		/// drop enum values that fail to convert.
		/// </summary>
		private readonly IEnumDefinitionStore _enumDefinitionStore;
		/// <summary>
		/// May be null; every call to it is null-guarded, so without it all properties go through
		/// the built-in conversion.
		/// </summary>
		private readonly IConventionalModelSchemaConverter _customConverter;

		/// <summary>
		/// Constructs a new instance of <see cref="LegacyDictionaryToPropertyObjectConverter"/>.
		/// </summary>
		/// <param name="propertyObjectFactory">A required factory instance.</param>
		/// <param name="enumDefinitionStore">A required enum definition store.</param>
		/// <param name="customConverter">An optional custom model schema converter.</param>
		public LegacyDictionaryToPropertyObjectConverter(IPropertyObjectFactory propertyObjectFactory, IEnumDefinitionStore enumDefinitionStore, IConventionalModelSchemaConverter customConverter = null)
		{
			_propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
			_enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
			_customConverter = customConverter;
		}

		/// <summary>
		/// Creates the <see cref="PropertyObject"/> from a dictionary.
		/// </summary>
		/// <param name="objectInfo">Dictionary containing graphical object information.</param>
		/// <param name="theme">An (optional) screen theme the object is going to be used on.</param>
		public PropertyObject CreatePropertyObject(IDictionary<string, object> objectInfo, string theme = null)
		{
			if (objectInfo == null)
			{
				throw new ArgumentNullException(nameof(objectInfo));
			}

			// The theme only reaches the root object, because the recursive calls for children do
			// not pass it on.
			return CreatePropertyObjectImpl(objectInfo, parent: null, theme: theme);
		}

		/// <summary>
		/// Creates the <see cref="PropertyObject"/> from a dictionary and returns all child elements in a flat list.
		/// </summary>
		/// <param name="objectInfo">Dictionary containing graphical object information.</param>
		public (PropertyObject, IList<PropertyObject>) CreatePropertyObjectWithFlatChildren(IDictionary<string, object> objectInfo)
		{
			if (objectInfo == null)
			{
				throw new ArgumentNullException(nameof(objectInfo));
			}

			// In flat mode, every descendant at any depth is added to this list instead of its
			// parent's Children, because the same list is passed down through each recursive call.
			IList<PropertyObject> children = new List<PropertyObject>();
			return (CreatePropertyObjectImpl(objectInfo, parent: null, getFlatChildren: children), children);
		}

		#region 19.1.1.2.0 Image Backward compatibility fix

		/// <summary>
		/// Runs for every property entry, but changes only the "ImagePath" entry of a ClipArt
		/// object when the object's subtype was mapped to clip art and yielded a file path.
		/// </summary>
		private static void UpdateImagePathForClipArt(PropertyObject propertyObject, IDictionary<string, object> propDictionary, string filePath)
		{
			// This is a fix for the back-ward compatibility issue for the Image imported in 19.1.1.2.0.
			// Only applies for the ClipArt, and the importLegacyClipArtPath is not null, otherwise return.
			if (propertyObject.SubType != Constants.ClipArt ||
				filePath == null)
			{
				return;
			}

			// Only process the ImagePath property.
			if (!propDictionary.TryGetValue<string>(Constants.Name, out var propName) ||
				propName != "ImagePath")
			{
				return;
			}

			// Only updates the Picture [Image folder] path, i.e. Value.Path.
			if (!propDictionary.TryGetValue(Constants.Value, out var binderProp))
			{
				return;
			}

			// A non-dictionary Value, such as a plain string, is replaced by a Resource dictionary
			// whose Source holds the clip-art path, flagged IsClipArt.
			if (!(binderProp is IDictionary<string, object> bindingTextDict))
			{
				if (propName == "ImagePath")
				{
					var path = new Dictionary<string, object>
					{
						{ "Path", filePath },
						{ "Type", "Image" },
						{ "IsClipArt", true },
					};

					var source = new Dictionary<string, object>
					{
						{ "Type", "Resource" },
						{ "ResourceType", "Image" },
						{ "Source", path },
					};

					propDictionary["Value"] = source;
				}
			}
			else
			{
				// Types differ by origin: directly a shell path or Library images.
				if (bindingTextDict.TryGetValue(Constants.Source, out var source) && source is Dictionary<string, object> dictSource)
				{
					// Only an existing Path key is overwritten, so a Source dictionary without one
					// is left as it is.
					if (dictSource.ContainsKey(Constants.Path))
					{
						dictSource[Constants.Path] = filePath;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Steps run in a fixed order: create the object, set defaults (size, description, studio
		/// icon size), custom initialization, then Properties, then children. Anything set before
		/// SetProperties can be overwritten by an explicit entry in the dictionary.
		/// </summary>
		private PropertyObject CreatePropertyObjectImpl(
			IDictionary<string, object> objectInfo,
			PropertyObject parent,
			IList<PropertyObject> getFlatChildren = null,
			string theme = null)
		{
			var (type, subType) = GetTypeInfo(objectInfo);
			// A missing, non-string or empty Name gives an empty name instead of an error.
			var name = GetString(objectInfo, "Name", ignoreError: true) ?? GetDefaultName();

			#region 19.1.1.2.0 Image Backward compatibility fix
			var filePath = default(string);
			// A Static subtype that ClipArtHelper recognizes is swapped for the ClipArt subtype,
			// and its file path is passed on to SetProperties for the ImagePath rewrite.
			if (type == ObjectType.Static && 
				!string.IsNullOrEmpty(subType) &&
				ClipArtHelper.TryGetClipArt(subType, out filePath))
			{
				subType = Constants.ClipArt;
			}

			#endregion

			PropertyObject propertyObject;
			try
			{
				propertyObject = _propertyObjectFactory.CreatePropertyObject(type, subType, name);
			}
			catch (PropertyDefinitionNotFoundException)
			{
				// The factory's missing-definition error is turned into a message key plus
				// arguments: the name and "type/subtype", with nulls turned into empty strings.
				throw new CompatibilityException("UNSUPPORTED_OBJECT_FOUND_ERROR_MSG", new List<object> { name ?? string.Empty, $"{type}/{subType ?? string.Empty}" });
			}

			// Ensure uniqueness for object during import
			propertyObject.UniqueId = Guid.NewGuid();
            
			// CR2 Issue: AG interface latest design changes need to be set when create corresponding compatibility object. 
			if (parent != null && propertyObject.Type == ObjectType.Static)
			{
				// Only static children get layout-dependent default sizes, and this happens before
				// Properties are applied.
				SetDefaultSize(parent, propertyObject);
			}

			#region 20.1.0 Graphical object description
			if (objectInfo.TryGetValue("Description", out string valAnalysisDescription) && !string.IsNullOrEmpty(valAnalysisDescription))
			{
				propertyObject.SetValue("Description", valAnalysisDescription);
			}
			#endregion

			if (propertyObject.Type == ObjectType.TextDisplay)
			{
				// Only the root object gets a theme, so this default never applies to nested text
				// displays.
				if(theme == Constants.StudioTheme)
				{
					// Set icon size as 10 by default in studio theme
					propertyObject.SetValue("Icon.Switches.Font.Size", 10);
				}
			}

			_customConverter?.InitializeObject(propertyObject, objectInfo);

			SetProperties(propertyObject, objectInfo, filePath);

			// TextDisplay objects never get children. "Children" is checked first, and
			// "GraphicalObjects" is read only when it is absent.
			if (propertyObject.Type != ObjectType.TextDisplay && (objectInfo.TryGetValue("Children", out var value) || objectInfo.TryGetValue("GraphicalObjects", out value)))
			{
				switch (value)
				{
					// Non-dictionary list items are skipped by EnumeratePropertyObjects.
					case IList list:
						if (getFlatChildren != null)
						{
							getFlatChildren.AddRange(EnumeratePropertyObjects(list, propertyObject, getFlatChildren));
						}
						else
						{
							propertyObject.Children.AddRange(EnumeratePropertyObjects(list, propertyObject, getFlatChildren));
						}
						break;
					case IDictionary<string, object> dictionary:
						if (getFlatChildren != null)
						{
							// The argument runs before Add, so a nested object's own descendants
							// enter the flat list before the object itself.
							getFlatChildren.Add(CreatePropertyObjectImpl(dictionary, propertyObject, getFlatChildren));
						}
						else
						{
							propertyObject.Children.Add(CreatePropertyObjectImpl(dictionary, propertyObject, getFlatChildren));
						}
						break;
				}
			}

			return propertyObject;
		}

		private static void SetDefaultSize(PropertyObject parent, PropertyObject propertyObject)
		{
			// The parent's subtype must parse as a LayoutType, so a parent that is not a layout
			// leaves the child's size untouched.
			if (!Enum.TryParse<LayoutType>(parent.SubType, out var parentLayoutType))
			{
				return;
			}

			switch (parentLayoutType)
			{
				case LayoutType.StatusBar:
				case LayoutType.AlarmBanner:
				case LayoutType.Menu:
				case LayoutType.NotificationBar:
				case LayoutType.PopupContainer:
					// Only these five container layouts give static children a default height and
					// width.
					ScreenCompatibilityHelper.SetDefaultHeightAndWidth(propertyObject);
					break;
			}
		}

		private static string GetDefaultName()
		{
			return string.Empty;
		}

		private IEnumerable<PropertyObject> EnumeratePropertyObjects(IEnumerable objects, PropertyObject parent, IList<PropertyObject> getFlatChildren)
		{
			// Lazy: the objects are created only when the caller enumerates the result, which here
			// happens inside AddRange.
			return objects
				.OfType<IDictionary<string, object>>()
				.Select(x => CreatePropertyObjectImpl(x, parent, getFlatChildren));
		}

		private static (ObjectType type, string subType) GetTypeInfo(IDictionary<string, object> objectInfo)
		{
			// Type is mandatory, so a missing, non-string or empty Type throws FormatException.
			var type = GetString(objectInfo, "Type", ignoreError: false);
			string subType = null;
			if (objectInfo.TryGetValue("SubType", out var subTypeValue))
			{
				subType = subTypeValue.ToString();
			}

			// A Type that parses as ObjectType, or any object with a SubType, returns the parse's
			// out value with that SubType. Otherwise the raw Type string becomes the subtype of a
			// Static object, e.g. Type "Lamp" without SubType gives (Static, "Lamp").
			if (type.TryParseToEnum<ObjectType>(out var t) || subType != null)
			{
				return (t, subType);
			}

			return (ObjectType.Static, type);
		}

		/// <summary>
		/// Three failures are checked in order: missing key, non-string value, empty string. With
		/// ignoreError each gives null; otherwise each throws a FormatException naming the key.
		/// </summary>
		private static string GetString(IDictionary<string, object> dictionary, string key, bool ignoreError)
		{
			if (!dictionary.TryGetValue(key, out var value))
			{
				if (ignoreError)
				{
					return null;
				}

				throw new FormatException($"The object must have valid '{key}'.");
			}

			if (value is not string s)
			{
				if (ignoreError)
				{
					return null;
				}

				throw new FormatException($"The '{key}' must be string.");
			}

			if (string.IsNullOrEmpty(s))
			{
				if (ignoreError)
				{
					return null;
				}

				throw new FormatException($"The '{key}' cannot be null or empty.");
			}

			return s;
		}

		private void SetProperties(PropertyObject propertyObject, IDictionary<string, object> objectInfo, string imagePath)
		{
			if (!objectInfo.TryGetValue("Properties", out var properties))
			{
				return;
			}

			// A missing Properties key is fine, but one that is present and is not a list is an
			// error. Non-dictionary entries inside it are skipped.
			if (properties is not IList propertyInfoes)
			{
				throw new FormatException("Value for Properties must be an array.");
			}

			propertyInfoes.OfType<IDictionary<string, object>>().ForEach(propertyInfo =>
			{
				SetPropertyFromDictionary(propertyObject, propertyInfo, imagePath);
			});
		}

		private void SetPropertyFromDictionary(PropertyObject propertyObject, IDictionary<string, object> propertyInfo, string imagePath)
		{
			if (propertyInfo.Count == 0)
			{
				return;
			}

			// An entry whose Name equals the Name key constant also renames the object from its
			// Value; the entry still goes on to normal property handling.
			if (propertyInfo.TryGetValue(Constants.Name, out var nameValue) &&
				Constants.Name.Equals(nameValue))
			{
				propertyObject.Name = propertyInfo[Constants.Value].ToString();
			}
			
			#region 19.1.1.2.0 Image Backward compatibility fix
			UpdateImagePathForClipArt(propertyObject, propertyInfo, imagePath);

			#endregion
			
			bool createListForMultiProperty = true;

			if (_customConverter != null)
			{
				// With no parent, this is the entry's own FullName when it has no "..", otherwise
				// just its Name.
				var fullName = GetFullName(propertyInfo, null);
				if (!string.IsNullOrEmpty(fullName))
				{
					propertyInfo["FullName"] = fullName;
				}

				var setValueResult = _customConverter.TrySetPropertyValue(propertyObject, fullName, propertyInfo);
				// IgnoreParentContinueForChildren stops the list from being resized but still lets
				// the entry's child values be applied. Ignore skips the entry entirely.
				if (setValueResult == SetValueResult.IgnoreParentContinueForChildren)
				{
					createListForMultiProperty = false;
				}

				if (setValueResult == SetValueResult.Ignore)
				{
					return;
				}
			}

			SetProperty(propertyObject, propertyInfo, null, createListForMultiProperty);
		}

		private void SetProperty(PropertyObject propertyObject, IDictionary<string, object> propertyInfo,
			IProperty parentProperty, bool createListForMultiProperty = true)
		{
			if (propertyInfo.Count == 0)
			{
				return;
			}

			// Name is mandatory here, so a non-empty entry without a string Name throws even when
			// the property would not exist.
			var propertyName = GetString(propertyInfo, "Name", ignoreError: false);

			if (propertyInfo.TryGetValue(Constants.Type, out var type))
			{
				if (type.ToString() == Constants.List || type.ToString() == Constants.StructList)
				{
					// The current list's start index is read from the existing property, so
					// rebuilt element names line up with it. For example, a start index of 1 names
					// elements "1", "2", and so on.
					var listStartIndex = propertyObject.GetValue(propertyName) is IListProperty listProp ? listProp.ListStartIndex : 0;
					propertyInfo = ConvertToStructList(propertyInfo, listStartIndex);
				}
			}

			IProperty property;

			if (parentProperty is IPropertyCollection propertyCollection)
			{
				property = propertyCollection.GetDirectProperty(propertyName);
			}
			else
			{
				property = propertyObject.Properties.GetDirectProperty(propertyName);
			}

			// Entries naming no known property are skipped silently, which lets unknown legacy
			// properties pass without error.
			if (property == null)
			{
				return;
			}

			switch (property)
			{
				#region SinglevalueProperty
				case ISingleValueProperty:
					SetSingleValuePropertyValue(propertyObject, property, propertyInfo);
					break;
				#endregion

				#region MultiValueProperty
				case IStructProperty:
				case IListProperty:
					SetMultiPropertyValue(propertyObject, property, propertyInfo, createListForMultiProperty);
					break;
				#endregion

				default:
					// Any property kind other than single-value, struct or list stops the whole
					// import with NotSupportedException.
					throw new NotSupportedException("PropertyType is not supported.");
			}
		}

		private static string GetFullName(IDictionary<string, object> propertyInfo, IProperty parentProperty)
		{
			var fullName = GetString(propertyInfo, "FullName", ignoreError: true);
			// A FullName containing ".." is not used and is rebuilt from the parent chain instead.
			if (!string.IsNullOrEmpty(fullName) && !fullName.Contains(".."))
			{
				// For struct list, the flat children does not confrom to the schema.
				return fullName;
			}

			var propertyName = GetString(propertyInfo, "Name", ignoreError: false);
			var property = parentProperty;
			var names = new List<string>();

			// Walks up from the parent, prepending names, so a parent "Font" under "Icon" with
			// child "Size" gives "Icon.Font.Size". If the child's name already appears in the
			// chain, it is not appended again.
			while (property != null)
			{
				names.Insert(0, property.Name);
				property = property.Parent;
			}

			if (!names.Contains(propertyName))
			{
				names.Add(propertyName);
			}

			return string.Join(".", names);
		}

		private void SetMultiPropertyValue(
			PropertyObject propertyObject,
			IProperty property,
			IDictionary<string, object> propertyInfo,
			bool createList = true)
		{
			IList value = null;
			if (propertyInfo.TryGetValue("Value", out var propValue) &&
				propValue != null)
			{
				// A present, non-null Value must be a list. A missing or null Value still allows a
				// resize driven by Count.
				value = propValue as IList;
				if (value == null)
				{
					throw new FormatException("Struct value must be a collection of properties.");
				}
			}

			if (createList)
			{
				if (property is IListProperty listProperty)
				{
					// The list is resized before children are set, so element entries can find
					// their target indices.
					UpdateListElements(listProperty, propertyInfo, value?.Count);
				}
			}

			if (value != null)
			{
				value.OfType<IDictionary<string, object>>().ForEach(childPropertyInfo =>
				{
					this.ConvertAndSetProperty(propertyObject, property, childPropertyInfo);
				});
			}
		}

		private void ConvertAndSetProperty(PropertyObject propertyObject, IProperty property,
			IDictionary<string, object> childPropertyInfo)
		{
			if (childPropertyInfo.Count == 0)
			{
				return;
			}

			var fullName = GetFullName(childPropertyInfo, property);

			bool createListForMultiProperty = true;
			if (_customConverter != null)
			{
				if (!string.IsNullOrEmpty(fullName))
				{
					childPropertyInfo["FullName"] = fullName;
				}

				var setValueResult = _customConverter.TrySetPropertyValue(propertyObject, fullName, childPropertyInfo);
				if (setValueResult == SetValueResult.IgnoreParentContinueForChildren)
				{
					createListForMultiProperty = false;
				}

				if (setValueResult == SetValueResult.Ignore)
				{
					return;
				}
			}

			this.SetProperty(propertyObject, childPropertyInfo, property, createListForMultiProperty);
		}

		private static void UpdateListElements(IListProperty listProperty, IDictionary<string, object> propertyInfo, int? listCount)
		{
			// An explicit Count wins over the number of supplied values. With neither, the list
			// keeps its size.
			var noOfElements = GetListElementCount(propertyInfo);

			if (!noOfElements.HasValue)
			{
				if (listCount == null)
				{
					return;
				}

				noOfElements = listCount;
			}

			if (noOfElements < listProperty.Count)
			{
				// Excess elements are removed from the front. For example, 5 elements with a
				// target of 3 calls RemoveRange(0, 2).
				listProperty.RemoveRange(0, listProperty.Count - noOfElements.Value);
			}
			else if (noOfElements > listProperty.Count)
			{
				// A shortfall is passed to Insert at position 0. For example, 2 elements with a
				// target of 4 calls Insert(0, 2).
				listProperty.Insert(0, noOfElements.Value - listProperty.Count);
			}
		}

		private static int? GetListElementCount(IDictionary<string, object> propertyInfo)
		{
			if (!propertyInfo.TryGetValue("Count", out var value))
			{
				return null;
			}

			// Count must convert to an int of at least zero. Anything else, including -1, throws.
			if (PrimitiveValueConverter.TryConvert<int>(value, out var nc) == true && nc >= 0)
			{
				return nc;
			}

			throw new FormatException("List Count must be a positive number or zero.");
		}

		private void SetSingleValuePropertyValue(PropertyObject propertyObject, IProperty property,
			IDictionary<string, object> propertyInfo)
		{
			// An entry without a Value leaves the property at its current value.
			if (!propertyInfo.TryGetValue("Value", out var value))
			{
				return;
			}

			var fullName = GetFullName(propertyInfo, property);
			if (!string.IsNullOrEmpty(fullName))
			{
				propertyInfo["FullName"] = fullName;
			}
			
			// Here only Ignore matters. Any other result from the custom converter still lets the
			// built-in conversion write the value.
			if (_customConverter?.TrySetPropertyValue(propertyObject, fullName, propertyInfo) == SetValueResult.Ignore)
			{
				return;
			}

			object propertyValue = ConvertTo(property.Type, value, out var isConverted);

			// A non-binding value that did not convert to an enum-typed property is dropped,
			// leaving the property's current value.
			if (propertyValue is not BindingValue && _enumDefinitionStore.GetEnumDefinition(property.Type) != null && isConverted == false)
			{
				return;
			}

			(property as IPropertyInternal)?.SetValueInternal(propertyValue);
		}

		private object ConvertTo(string type, object value, out bool isConverted)
		{
			isConverted = false;
			// Null and DBNull both clear the value and report isConverted false.
			if (value == null || value == DBNull.Value)
			{
				return null;
			}

			if (!Enum.IsDefined(typeof(PrimitiveType), type))
			{
				// For non-primitive type names, the value becomes a string with all spaces removed
				// before enum lookup. For example, " Top Left " becomes "TopLeft".
				value = value.ToString()!.Trim().Replace(" ", "");
			}
			
			var conversionResult = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(type, _enumDefinitionStore, value);

			if (conversionResult.PrimitiveType == null)
			{
				// No primitive or enum match means a predefined type. Only "Points" is accepted,
				// and its value passes through unchanged.
				return ConvertToPredefinedType(type, value);
			}

			isConverted = conversionResult.IsConverted;
			if (conversionResult.IsConverted)
			{
				return conversionResult.ConvertedValue;
			}

			// An unconverted value is tried as a binding. If it is not one, the raw value is
			// stored as it is.
			return ConvertToBindingValue(value, conversionResult.PrimitiveType.Value) ?? value;
		}

		private static object ConvertToPredefinedType(string type, object value)
		{
			switch (type)
			{
				case "Points":
					return value;
				default:
					throw new NotImplementedException($"Converting from {value.GetType()} to '{type}' is not implemented.");
			}
		}

		private static BindingValue ConvertToBindingValue(object value, PrimitiveType primitiveType)
		{
			// A value whose CLR type already maps to a primitive type cannot be a binding, so null
			// is returned and the raw value is kept.
			var propertiesMap = value.GetType().ToPrimitiveType();
			if (propertiesMap != null)
			{
				return null;
			}

			if (value is not IDictionary<string, object> dictionary)
			{
				throw new FormatException("Invalid format for the value. If the binding is set, a dictionary is expected with BindingType.");
			}

			// Both BindingType and BindingText are required. If either is missing or invalid, the
			// dictionary is treated as not being a binding.
			var bindingType = GetEnum<BindingType>(dictionary, "BindingType", ignoreError: true);
			if (bindingType == null)
			{
				return null;
			}

			var bindingText = GetString(dictionary, "BindingText", ignoreError: true);
			if (string.IsNullOrEmpty(bindingText))
			{
				return null;
			}

			// A missing or unparsable BindingMode defaults to TwoWay.
			var bindingMode = GetEnum<BindingMode>(dictionary, "BindingMode", ignoreError: true) ?? BindingMode.TwoWay;
			var converterName = GetString(dictionary, "ConverterName", ignoreError: true);
			var converterId = GetId(dictionary, "ConverterId");
			var fallbackValue = dictionary.GetValueOrDefault("FallbackValue");
			if (fallbackValue != null)
			{
				// convert the value to the right type
				fallbackValue = PrimitiveValueConverter.TryConvert(primitiveType, fallbackValue);
			}

			var bindingValue = new BindingValue(
				bindingType.Value,
				bindingText,
				bindingMode,
				converterName,
				converterId == Guid.Empty ? null : converterId,
				fallbackValue);
			return bindingValue;
		}

		private static T? GetEnum<T>(IDictionary<string, object> dictionary, string key, bool ignoreError) where T : struct
		{
			// The raw value is turned into a string before parsing, so numeric and textual enum
			// forms both go through TryParseToEnum.
			var v = dictionary.TryGetValue(key, out var rawV) ? rawV.ConvertToString() : null;
			if (!string.IsNullOrEmpty(v) && v.TryParseToEnum<T>(out var t))
			{
				return t;
			}

			if (ignoreError)
			{
				return null;
			}

			throw new FormatException($"The object must have valid '{key}'.");
		}

		private static Guid GetId(IDictionary<string, object> dictionary, string key)
		{
			if (!dictionary.TryGetValue(key, out var value))
			{
				// A missing or empty id is not an error. Only a non-empty value that fails to
				// parse throws.
				return Guid.Empty;
			}

			var s = value.ConvertToString();
			if (string.IsNullOrEmpty(s))
			{
				return Guid.Empty;
			}

			if (s.TryParseToGuidFromDbString(out var id))
			{
				return id;
			}

			throw new FormatException($"Value for id id not in the expected format.");
		}

		#region indexed string to actual format conversion

		private static IDictionary<string, object> ConvertToStructList(IDictionary<string, object> property, int listStartIndex)
		{
			// Without Name or FullName, an empty dictionary is returned. It has no Value or Count,
			// so the setters that follow change nothing.
			IDictionary<string, object> structListPropertyInfo = new Dictionary<string, object>();

			if (!property.TryGetValue(Constants.Name, out var name))
			{
				return structListPropertyInfo;
			}

			if (!property.TryGetValue(Constants.FullName, out var fullName))
			{
				return structListPropertyInfo;
			}

			var list = new List<object>();
			structListPropertyInfo[Constants.Name] = name;
			structListPropertyInfo[Constants.Value] = list;
			structListPropertyInfo[Constants.FullName] = fullName;

			// Count is not copied, so the list is later resized to the number of original
			// elements.
			if (!property.TryGetValue(Constants.Value, out var value) || value is not IList<object> oldList)
			{
				return structListPropertyInfo;
			}

			var index = 0;
			foreach (var structObj in oldList)
			{
				IDictionary<string, object> listProperty = new Dictionary<string, object>();
				// Every original element yields one entry, left empty if it is not a dictionary
				// with a list Value. The index advances only for converted elements.
				if (structObj is IDictionary<string, object> structObject &&
					structObject.TryGetValue(Constants.Value, out var underStructValue) &&
					underStructValue is IList<object> underStructObjects)
				{
					listProperty.AddRange(GetConvertedListToNameValuePairForStructList(index + listStartIndex, underStructObjects));
					index++;
				}

				list.Add(listProperty);
			}

			return structListPropertyInfo;
		}

		private static IDictionary<string, object> GetConvertedListToNameValuePairForStructList(int index, IList<object> listItem)
		{
			// The item's Name and FullName default to the index as an invariant-culture string,
			// e.g. "2".
			IDictionary<string, object> listItemProp = new Dictionary<string, object>()
			{
				[Constants.Name] = index.ToString(CultureInfo.InvariantCulture),
				[Constants.FullName] = index.ToString(CultureInfo.InvariantCulture),
			};

			// The first dictionary parameter's FullName, with ".." replaced by "[index].", names
			// the whole item. For example, "Items..Text" at index 2 becomes "Items[2].Text".
			if (listItem.OfType<Dictionary<string, object>>().FirstOrDefault() is Dictionary<string, object> firstElement &&
				firstElement.TryGetValue(Constants.FullName, out string structListItemfullName))
			{
				if (structListItemfullName.Contains(".."))
				{
					structListItemfullName = structListItemfullName.Replace("..", $"[{index}].");
				}

				listItemProp[Constants.FullName] = structListItemfullName;
			}

			var parameterList = new List<object>();
			listItemProp[Constants.Value] = parameterList;
			foreach (var item in listItem)
			{
				IDictionary<string, object> parameterItem = new Dictionary<string, object>();
				// Only parameters with both Name and Value are copied. Others stay empty
				// dictionaries, which ConvertAndSetProperty later skips because their Count is
				// zero.
				if (item is IDictionary<string, object> property &&
					property.TryGetValue(Constants.Name, out _) &&
					property.TryGetValue(Constants.Value, out _))
				{
					parameterItem.AddRange(property);
				}

				if (parameterItem.TryGetValue(Constants.FullName, out string fullName))
				{
					// Replacing ".." lets GetFullName accept this FullName as it is instead of
					// rebuilding it from the parent chain.
					if (fullName.Contains(".."))
					{
						fullName = fullName.Replace("..", $"[{index}].");
					}

					parameterItem[Constants.FullName] = fullName;
				}

				parameterList.Add(parameterItem);
			}

			return listItemProp;
		}
		#endregion
	}
}
