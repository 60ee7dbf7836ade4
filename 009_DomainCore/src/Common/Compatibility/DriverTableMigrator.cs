/*
 * Migrates driver configurations from a legacy SQLite database into the new store, producing one
 * DriverEntity per table whose name matches the pattern in GetSelectQuery, with its equipment
 * attached. Each driver or equipment table holds name/value rows, which are read into a
 * dictionary, used to set identity fields, then copied onto matching properties of an object built
 * by the property factory. Each equipment is also recorded in the migration cache under its legacy
 * id, along with its driver's name and unique id. The order counters are instance fields, so order
 * numbers keep rising across every driver and equipment this migrator reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using EquipmentMigratedItem = Domain.Core.Common.Compatibility.EquipmentMigratedItem;

namespace Domain.Core.Common.Compatibility
{
    internal class DriverTableMigrator : DbToDbMigratorBase<DriverEntity>
    {
        /// <summary>
        /// Pre-incremented when used, so the first driver gets order 1 and the next gets 2; the
        /// counter is never reset.
        /// </summary>
        private long _driverOrder;
        private long _equipmentOrder;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private static readonly HashSet<string> IpAddressProperties = new HashSet<string>
        {
            "IPAddressString",
            "GatewayIpAddress",
            "ServerIP"
        };

        public DriverTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) :
            base(destinationDbPath, sourceDbPath, migrationContext)
        {
            // GetService returns null when the factory is not registered, and every later
            // CreatePropertyObject call relies on this field.
            _propertyObjectFactory = migrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.DriverType;
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            return new DriverDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };
        }

        protected override string GetSelectQuery()
        {
            return "SELECT name FROM sqlite_master WHERE name LIKE 'Driver_%_Configuration_%' ";
        }

        protected override async IAsyncEnumerable<(DriverEntity, LegacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            var tableName = record["name"].ToString();
            // The name is checked before ReadTableValuesAsync places it inside a bracketed SQL
            // identifier.
            tableName = SqlHelper.CheckForSqlInjectionLegacy(tableName);
            var (driver, legacyId) = await ReadDriverAndEquipmentsAsync(dbContext, tableName).ConfigureAwait(false);
            // Each table record yields exactly one driver with all its equipment already attached.
            yield return (driver, legacyId);
        }

        private async Task<(DriverEntity, LegacyId)> ReadDriverAndEquipmentsAsync(DbContextBase dbContext, string tableName)
        {
            var driver = await ReadDriverAsync(dbContext, tableName).ConfigureAwait(false);
            // The driver is converted before its equipment is read, so each equipment can be added
            // to the entity's collection as it is produced.
            var driverEntity = DriverModelFactory.ConvertToEntity(driver);
            await foreach (var equipment in ReadEquipmentsAsync(dbContext, driver, tableName).ConfigureAwait(false))
            {
                // The legacy equipment id is cached with the owning driver's name and unique id.
                MigrationContext.Cache.AddItem(ObjectType.EquipmentType, new LegacyId(equipment.Id),
                    new EquipmentMigratedItem(equipment.UniqueId, equipment.Name, equipment.InternalName, driverEntity.Name, driverEntity.UniqueId), null);

                driverEntity.Equipments.Add(equipment);
            }

            // The legacy id is the numeric "ID" read from the driver table.
            return (driverEntity, new LegacyId(driverEntity.Id));
        }

        private async Task<Driver> ReadDriverAsync(DbContextBase dbContext, string tableName)
        {
            var keyValues = await ReadTableValuesAsync(dbContext, tableName, ObjectType.DriverType).ConfigureAwait(false);

            // The indexer throws KeyNotFoundException if the table lacks InternalName, ID,
            // DriverName or EquipmentInternalName.
            var driver = _propertyObjectFactory.CreatePropertyObject<Driver>(ObjectType.DriverType, keyValues["InternalName"], null, null);
            driver.UniqueId = Guid.NewGuid();
            driver.Id = Convert.ToInt64(keyValues["ID"], CultureInfo.InvariantCulture);
            driver.Name = keyValues["DriverName"];
            driver.EquipmentInternalName = keyValues["EquipmentInternalName"];
            driver.Order = ++_driverOrder;

            // DisplayName falls back to Manufacturer only if the copied properties leave it null.
            ApplyProperties(driver, keyValues);
            driver.DisplayName ??= driver.Manufacturer;

            return driver;
        }


        private async IAsyncEnumerable<EquipmentEntity> ReadEquipmentsAsync(DbContextBase dbContext, Driver driver, string driverTableName)
        {
            // Turns the driver's configuration table name into a LIKE pattern for its equipment
            // tables, for example "Driver_5_Configuration_1" becomes "Driver_5_" and then
            // "Driver_5_Equipment_%". In LIKE, each "_" matches any single character.
            driverTableName = driverTableName[..driverTableName.IndexOf("Configuration", StringComparison.Ordinal)];
            driverTableName += "Equipment_%";

            var sql = "SELECT name FROM sqlite_master WHERE name LIKE @pattern ";

            using var command = dbContext.Database.GetDbConnection().CreateCommand();
            command.CommandText = sql;
            var patternParameter = command.CreateParameter();
            patternParameter.ParameterName = "@pattern";
            patternParameter.Value = driverTableName;
            command.Parameters.Add(patternParameter);
            // All table names are collected into a list before any equipment table is queried on
            // the same connection.
            var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
            var tableNames = new List<string>();

            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                tableNames.Add(SqlHelper.CheckForSqlInjectionLegacy(reader["name"].ToString()));
            }

            foreach (var t in tableNames)
            {
                var keyValues = await ReadTableValuesAsync(dbContext, t, ObjectType.EquipmentType).ConfigureAwait(false);
                var equipment = _propertyObjectFactory.CreatePropertyObject<Equipment>(ObjectType.EquipmentType, keyValues["InternalName"], null, null);

                equipment.UniqueId = Guid.NewGuid();
                equipment.Id = Convert.ToInt64(keyValues["ID"], CultureInfo.InvariantCulture);
                equipment.Name = keyValues["Name"];
                equipment.Order = ++_equipmentOrder;
                // Links each equipment to the driver model's freshly generated UniqueId.
                equipment.ParentId = driver.UniqueId;
                // Prefers "IPAddressString" over "IpAddress", and yields null when neither key is
                // present.
                equipment.IpAddress = keyValues.GetValueOrDefault("IPAddressString") ?? keyValues.GetValueOrDefault("IpAddress");

                ApplyProperties(equipment, keyValues);
                ApplyCheckSumProperties(equipment, keyValues);
                // Checksums and frames are applied after the general properties, using the same
                // key/value dictionary.
                ApplyFrames(equipment, keyValues);

                yield return DriverModelFactory.ConvertToEntity(equipment);
            }
        }

        private static async Task<Dictionary<string, string>> ReadTableValuesAsync(DbContextBase dbContext, string tableName, ObjectType objectType, CancellationToken cancellationToken = default)
        {
            using var command = dbContext.Database.GetDbConnection().CreateCommand();
            // The table name is bracket-quoted because it is not passed as a parameter.
            command.CommandText = $"select * from [{SqlHelper.CheckForSqlInjectionLegacy(tableName)}]";
            var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            var values = new Dictionary<string, string>();

            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // Raw names are normalized per object type, so the dictionary keys match property
                // names.
                var propertyName = SystemArchitectureHelper.FormatEquipmentPropertyNameForMigrate(reader["Name"].ToString(), objectType);
                var propertyValue = reader["Value"]?.ToString();
                propertyValue = UpdatePropertyValues(propertyName, propertyValue);
                
                // Add throws ArgumentException if two rows normalize to the same name.
                values.Add(propertyName, propertyValue);
            }


            return values;
        }

        private static string UpdatePropertyValues(string propertyName, string propertyValue)
        {
            if (propertyName == "IPAddressString" || propertyName == "IpAddress")
            {
                propertyValue = propertyValue?.Replace(" ", string.Empty);
            }

            // Rewrites this one legacy internal name to its other casing before it is used to
            // create the property object.
            if (propertyValue != null && propertyName == "InternalName" && propertyValue.Equals("FujiSxEthernetDriver"))
            {
                propertyValue = "FujiSXEthernetDriver";
            }

            return propertyValue;
        }

        private static void ApplyProperties(PropertyObject propertyObject, Dictionary<string, string> values)
        {
            // Only single-value leaf properties are filled, and stored keys with no matching
            // property are ignored.
            var dataMemberProperties = propertyObject.EnumerateLeafProperties().OfType<ISingleValueProperty>();
            foreach (var dataMemberProperty in dataMemberProperties)
            {
                
                if (!values.TryGetValue(dataMemberProperty.Name, out var value))
                {
                    continue;
                }

                if (string.IsNullOrEmpty(value) && IpAddressProperties.Contains(dataMemberProperty.Name))
                {
                    value = "0.0.0.0";
                }
                dataMemberProperty.SetValue(value);
            }
        }

        private static void ApplyCheckSumProperties(global::Domain.Core.SystemArchitecture.Equipment equipment, Dictionary<string, string> values)
        {
            // Iterates over a copy of the keys, so only checksum entries the equipment already
            // defines are overwritten, and no new keys are added.
            var keys = equipment.ChecksumValues.Keys.ToList();

            foreach (var k in keys)
            {
                if (!values.TryGetValue(k, out var value))
                {
                    continue;
                }

                equipment.ChecksumValues[k] = value;
            }
        }

        private static void ApplyFrames(global::Domain.Core.SystemArchitecture.Equipment equipment, Dictionary<string, string> values)
        {
            // A missing or empty "Frames" value leaves the equipment's frames untouched.
            if (!values.TryGetValue("Frames", out var frameStringValues) ||
                string.IsNullOrEmpty(frameStringValues))
            {
                return;
            }

            // The stored string is deserialized into a list of FrameValue; a null or empty list
            // stops here.
            var frameValues = Bellero.Shared.Serialization.Serializer.Deserialize<List<FrameValue>>(frameStringValues);

            if (frameValues == null || frameValues.Count == 0)
            {
                return;
            }

            FramesHelper.SetFrames(equipment, frameValues);

            // The remaining steps run only when "Addressing.IecAddress" reads as true.
            var isIec101 = equipment.TryGetValue<bool>("Addressing.IecAddress", out var val) && val;
            if (!isIec101)
            {
                return;
            }

            if (!(equipment.GetProperty("CommOpt.Frames") is IListProperty framesList))
            {
                return;
            }
            
            // An update is needed if any frame's StartAddress is missing or does not begin with
            // "%M", ignoring case.
            var needToUpdateFrames = framesList.OfType<IStructProperty>()
                .Any(f =>
                {
                    var address = f.GetValueOrDefault<string>("StartAddress");
                    return address == null || !address.StartsWith("%M", StringComparison.OrdinalIgnoreCase);
                });
            
            if (needToUpdateFrames)
            {
                // The true IEC flag is passed on to select how the frames are rewritten.
                FramesHelper.UpdateFramesBasedOnMode(equipment, framesList,isIec101);
            }
        }

        protected override MigratedItem CreateResultItem(DriverEntity entity)
        {
            // The result item reports the driver's unique id, name and internal name.
            return new MigratedItem(entity.UniqueId, entity.Name, entity.InternalName);
        }

        protected override InsertOperation<DriverEntity> InsertBulkOverride(DbContextBase dbContext, IList<DriverEntity> entities)
        {
            // Includes the Equipments collection so that child rows are inserted together with
            // each driver.
            return base.InsertBulkOverride(dbContext, entities).Include(x => x.Equipments);
        }
    }
}
