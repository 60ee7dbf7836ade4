/*
 * Loads every driver and equipment definition once from the IOManager Drivers folder under the
 * data path, caching the result so later calls return it directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bellero.Shared.Extensions;

namespace Domain.Core.PropertySystem
{
	internal class DriverDefinitionStore : IDriverDefinitionStore
	{
		readonly Common.IAppEnvService _appEnvService;
		private static readonly object LockObject = new object();

		public DriverDefinitionStore(Common.IAppEnvService appEnvService)
		{
			_appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
		}

		/// <summary>
		/// Volatile so a thread passing the unlocked check sees a fully published object.
		/// </summary>
		private volatile DriverDefinition? _driverDefinition;

		public DriverDefinition GetDrivers()
		{
			if (_driverDefinition != null) // 캐싱할 객체가 존재할 경우
				return _driverDefinition;

			// The lock is static, so loads by every store instance are serialized, though each
			// instance caches separately.
			lock (LockObject)
			{
				if (_driverDefinition != null) // 캐싱할 객체가 존재할 경우
					return _driverDefinition;

				var driverDefinitionReader = new DriverPropertyDefinitionReader();

				var dir = Path.Combine(_appEnvService.BelleRoDataPath, "IOManager", "Drivers");

				var drivers = new Dictionary<Common.TypeKey, PropertyDefinitionCollection>();

				var driverDefs = driverDefinitionReader.ReadDefinitions(dir);

				driverDefs.ForEach(driver =>
				{
					// Add throws on a repeated key, such as two drivers sharing an equipment name;
					// the cache then stays null, so the next call reloads.
					drivers.Add(Common.TypeKey.Create(Common.ObjectType.Driver, driver.InternalName), driver.Properties);

					driver.Equipments.ForEach(equipment =>
					{
						drivers.Add(Common.TypeKey.Create(Common.ObjectType.Equipment, equipment.EquipmentName), equipment.Properties);
					});
				});

				// EnumDefinition is read only after ForEach has enumerated the lazy query, so
				// every converter has already been given it.
				var driverDefinition = new DriverDefinition(drivers, driverDefinitionReader.EnumDefinition);
				_driverDefinition = driverDefinition;

				return driverDefinition;
			}
		}
	}
}
