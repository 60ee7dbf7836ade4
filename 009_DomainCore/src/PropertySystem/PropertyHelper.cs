/*
 * Exposes the property, type and enum definition stores and the property object factory as static
 * members, resolved from DomainServiceProvider.Instance on first access and then held in one
 * shared Memento. SetStores and SetPropertyObjectFactory overwrite entries of that Memento, so
 * they trigger resolution first and every later read sees the replacement. The GetDefaultValue
 * extension picks a type-specific source for some object types before falling back to the property
 * definition store. IsValueDefault and IsValueEquals compare values after converting them to the
 * property type's primitive or enum form.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.VariableManagement;
using System;

namespace Domain.Core.PropertySystem
{
	public static class PropertyHelper
	{
		internal static TargetResolution? CurrentTargetResolution { get; set; }

		private static Memento GetStores()
		{
			return new Memento
			{
				EnumStore = GetWithoutException<IEnumDefinitionStore>(),
				TypeStore = GetWithoutException<ITypeDefinitionStore>(),
				PropertyStore = GetWithoutException<IPropertyDefinitionStore>(),
				Factory = GetWithoutException<IPropertyObjectFactory>(),
				DeviceAddressDefinitionStore = GetWithoutException<IDeviceAddressPropertyDefinitionReader>()
			};
		}

		private static T GetWithoutException<T>() where T : class
		{
			// The null-forgiving operator only quiets nullable analysis; whatever
			// GetOptionalService returns is stored unchanged.
			return DomainServiceProvider.Instance.GetOptionalService<T>()!;
		}

		private sealed class Memento
		{
			public IPropertyDefinitionStore PropertyStore = null!;
			public IEnumDefinitionStore EnumStore = null!;
			public ITypeDefinitionStore TypeStore = null!;
			public IPropertyObjectFactory Factory = null!;
			public IDeviceAddressPropertyDefinitionReader DeviceAddressDefinitionStore = null!;
		}

		/// <summary>
		/// Lazy&lt;T&gt; in its default thread-safety mode runs GetStores once, even when first
		/// reached from several threads at once.
		/// </summary>
		private static readonly Lazy<Memento> Stores = new(GetStores);

		public static IPropertyDefinitionStore PropertyDefinitionStore => Stores.Value.PropertyStore;

		public static IEnumDefinitionStore EnumDefinitionStore => Stores.Value.EnumStore;

		public static ITypeDefinitionStore TypeDefinitionStore => Stores.Value.TypeStore;

		public static IPropertyObjectFactory PropertyFactory => Stores.Value.Factory;

		public static void SetStores(IPropertyDefinitionStore propertyDefinitionStore, ITypeDefinitionStore typeDefinitionStore, IEnumDefinitionStore enumDefinitionStore)
		{
			// Reading Stores.Value resolves all services first if that hasn't happened yet; the
			// arguments are then assigned in turn, so a null later argument leaves the earlier
			// ones already replaced.
			var stores = Stores.Value;
			stores.PropertyStore = propertyDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(propertyDefinitionStore));
			stores.TypeStore = typeDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(typeDefinitionStore));
			stores.EnumStore = enumDefinitionStore ?? throw Exceptions.ArgumentNull(nameof(enumDefinitionStore));
		}

		public static void SetPropertyObjectFactory(IPropertyObjectFactory propertyObjectFactory)
		{
			Stores.Value.Factory = propertyObjectFactory ?? throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
		}

		public static object? GetDefaultValue(this PropertyObject propertyObject, string propertyFullName)
		{
			if (propertyObject is null)
				throw new ArgumentNullException(nameof(propertyObject));
			// Target and DeviceAddress use only their own source. GraphicObject, Variable and
			// GlobalScriptThread try theirs and fall back to the store when it finds nothing or
			// the object isn't the expected class; the two local variable types and all others go
			// straight to the store.
			switch (propertyObject.Type)
			{
				case ObjectType.Target:
					return TargetDefaultValueManager.GetDefaultValue(propertyObject, propertyFullName, PropertyDefinitionStore);
				case ObjectType.GraphicObject:
					if (GraphicObjectDefaultValueManager.TryGetDefaultValue(propertyObject, propertyFullName, out var propertyValue))
						return propertyValue;
					break;
				case ObjectType.Variable:
					if (propertyObject is Variable variable &&
						VariableHelper.TryGetDefaultValue(variable, propertyFullName, out propertyValue))
						return propertyValue;
					break;
				case ObjectType.GlobalScriptThread:
					if (propertyObject is LocalVariable lVariable &&
						VariableHelper.TryGetDefaultValue(lVariable, propertyFullName, out propertyValue))
						return propertyValue;
					break;
				case ObjectType.LocalVariableDefinition:
				case ObjectType.LocalVariable:
					break;
				case ObjectType.DeviceAddress:
					return Stores.Value.DeviceAddressDefinitionStore.GetDefaultValue(propertyObject.Type, propertyObject.SubType, propertyFullName);
				default:
					break;
			}

			return PropertyDefinitionStore.GetDefaultValue(propertyObject.Type, propertyObject.SubType, propertyFullName);
		}

		public static bool IsValueDefault(this ISingleValueProperty property, PropertyObject propertyObject, object value, out object? defaultValue, out object? convertedValue)
		{
			if (property is null)
				throw new ArgumentNullException(nameof(property));
			// On the early exits defaultValue comes back raw; only on the last path is it
			// converted to the property's primitive type.
			defaultValue = GetDefaultValue(propertyObject, property.FullName);
			var conversionResult = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(property.Type, EnumDefinitionStore, value);
			// A property type with no primitive or enum form is never treated as default.
			if (conversionResult.PrimitiveType is null)
			{
				convertedValue = null;
				return false;
			}

			// An empty value and an empty default count as equal before the default is converted.
			if (PrimitiveValueConverter.IsEmpty(value) && PrimitiveValueConverter.IsEmpty(defaultValue))
			{
				convertedValue = null;
				return true;
			}

			defaultValue = PrimitiveValueConverter.TryConvert(conversionResult.PrimitiveType.Value, defaultValue);
			convertedValue = conversionResult.ConvertedValue;

			// A value that could not be converted is never default.
			return conversionResult.IsConverted && object.Equals(convertedValue, defaultValue);
		}

		public static bool IsValueEquals(object? value1, object? value2, string propertyType)
		{
			// Two nulls are equal, and one null never equals a value.
			if (value1 == null && value2 == null)
				return true;
			if (value1 == null || value2 == null)
				return false;

			var conversionResult1 = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(propertyType, EnumDefinitionStore, value1);
			// Only the first conversion's type is checked; the result is equality of the two
			// converted values.
			if (conversionResult1.PrimitiveType is null)
				return false;
			var conversionResult2 = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(propertyType, EnumDefinitionStore, value2);
			return conversionResult1.PrimitiveType is not null && object.Equals(conversionResult1.ConvertedValue, conversionResult2.ConvertedValue);
		}
	}
}
