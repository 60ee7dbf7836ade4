/*
 * Builds a device-address PropertyObject for one equipment and variable type: it fetches the
 * matching definitions from the reader, creates an object with an empty name, fills it with
 * properties made from those definitions, and returns the object together with those definitions.
 */
using System;

namespace Domain.Core.PropertySystem
{
	internal class DeviceAddressPropertyObjectFactory : IDeviceAddressPropertyObjectFactory
	{
		private readonly IDeviceAddressPropertyDefinitionReader _deviceAddressPropertyDefinitionStore;
		private readonly IPropertyObjectFactoryInternal _propertyObjectFactoryInternal;

		public DeviceAddressPropertyObjectFactory(IDeviceAddressPropertyDefinitionReader deviceAddressPropertyDefinitionStore, IPropertyObjectFactoryInternal propertyObjectFactoryInternal)
		{
			_deviceAddressPropertyDefinitionStore = deviceAddressPropertyDefinitionStore;
			_propertyObjectFactoryInternal = propertyObjectFactoryInternal;
		}

		public (PropertyObject PropObj, PropertyDefinitionCollection CachePropDef) CreatePropertyObject(
			string driverModuleName, long driverId, long equipmentId, Guid equipmentUniqueId, string variableType,
			string currentLanguage = "en-US")
		{
			var cachePropDef = _deviceAddressPropertyDefinitionStore.GetDeviceAddressPropertyDefinition(driverModuleName, driverId, equipmentId, equipmentUniqueId, variableType, currentLanguage);

			var equipmentName = String.Empty; // Equipment does not have a name

			// Joins GUID and variable type with a comma, e.g. variable type T gives "<guid>,T".
			var cacheInternalName = $"{equipmentUniqueId},{variableType}";

			var deviceAddressProp = new PropertyObject(Common.ObjectType.DeviceAddress, cacheInternalName, equipmentName);
			// The object must exist before this call because it is passed in along with the
			// definitions, and it receives the result only afterwards.
			var properties = _propertyObjectFactoryInternal.CreatePropertiesFromDefinitions(deviceAddressProp, cachePropDef);
			deviceAddressProp.SetProperties(properties);

			return (deviceAddressProp, cachePropDef);
		}
	}
}
