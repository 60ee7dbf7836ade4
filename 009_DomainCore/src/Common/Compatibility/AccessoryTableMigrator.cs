/*
 * Copies rows of the legacy ACCESSORY table into accessory entities, yielding each one with its
 * legacy numeric id for the base migrator to store. Each row's DATA text is read by the legacy
 * property deserializer. Entries whose value is a nested id/name dictionary become variable
 * bindings registered on the migration context and are removed from the data. The remaining
 * entries are saved as JSON in the entity's Data. A counter kept across rows sets each entity's
 * Order in the order rows are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AccessoryManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Serialization;
using Newtonsoft.Json;

namespace Domain.Core.Common.Compatibility;

internal class AccessoryTableMigrator : DbToDbMigratorBase<AccessoryEntity>
{
    /// <summary>
    /// Starts at 1 and is incremented once per converted row, so the first row read gets Order 1
    /// and the next gets 2. The count carries across calls for the life of this instance.
    /// </summary>
    private int _order = 1;
    public AccessoryTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) : base(destinationDbPath, sourceDbPath, migrationContext)
    {
    }

    /// <summary>
    /// isOldDb selects the source database path; otherwise the context opens the destination
    /// database.
    /// </summary>
    protected override Internals.DbContextBase GetDbContext(bool isOldDb = false)
        => new AccessoryDbContext(isOldDb ? SourceDbPath : DestinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
    protected override string GetSelectQuery() => @"SELECT ID, GUIDIDENTIFIER, TYPE, INTERFACE, DATA from ACCESSORY";

    protected override async IAsyncEnumerable<(AccessoryEntity, LegacyId)> ConvertToEntitiesAsync(Internals.DbContextBase dbContext, System.Data.Common.DbDataReader record)
    {
        await Task.CompletedTask.ConfigureAwait(false);
        var id = Convert.ToInt64(record[Constants.Id].ToString(), CultureInfo.InvariantCulture);
        var uniqueId = GetUniqueId(record["GuidIdentifier"].ToString());
        var entity = new AccessoryEntity
        {
            UniqueId = uniqueId,
            AccessoryType = GetAccessoryType(record[Constants.Type].ToString()),
            Interface = record["Interface"].ToString(),
            Name = GetAccessoryName(),
            Order = _order++
        };
        // UniqueId, Name and AccessoryType must already be set here because AddBinding copies them
        // into each binding.
        AddAccessoryBindingAndUpdateData(entity, record);

        yield return (entity, new LegacyId(id));
    }

    private void AddAccessoryBindingAndUpdateData(AccessoryEntity entity, System.Data.Common.DbDataReader record)
    {
        var dataString = record["Data"].ToString();
        var textReader = new StringReader(dataString);
        // If the data does not deserialize to a Dictionary, the method returns early and Data is
        // never assigned.
        if (LegacyPropertyObjectDeserializer.Deserialize(textReader) is not Dictionary<string, object> dataDictionary)
            return;

        var removeList = new List<string>();
        foreach (var keyValuePair in dataDictionary)
        {
            // Values that are not nested dictionaries stay in the data unchanged.
            if (keyValuePair.Value is not IDictionary<string, object> idAndName)
                continue;

            // The nested dictionary must contain both the Id and Name keys, or the indexer throws.
            var dataVariableId = Convert.ToInt64(idAndName[Constants.Id].ToString(), CultureInfo.InvariantCulture);
            var dataVariableName = PrimitiveValueConverter.ConvertToString(idAndName[Constants.Name]);
            AddBinding(entity, keyValuePair.Key, dataVariableId, dataVariableName);
            removeList.Add(keyValuePair.Key);
        }

        // Keys are removed only after the loop because changing a Dictionary while enumerating it
        // throws.
        removeList.ForEach(key => dataDictionary.Remove(key));
        // For example, {"A": {Id: 5, Name: "x"}, "B": 3} produces one binding for property A and
        // stores {"B":3}.
        entity.Data = JsonConvert.SerializeObject(dataDictionary);
    }

    private void AddBinding(AccessoryEntity entity, string propertyFullName, long variableId, string variableName)
    {
        LegacyId legacyVariableId = new(variableId);
        // Uses the full name of the already migrated variable when the cache has it, else keeps
        // the legacy name.
        var newVariableName = MigrationContext.Cache.GetItemById(ObjectType.Variable, legacyVariableId)?.FullName ?? variableName;
        var binding = new BindingEntity
        {
            Id = Guid.NewGuid(),
            ObjectType = ObjectType.Accessory,
            BindingText = newVariableName,
            BindingMode = BindingMode.OneWay,
            BindingType = BindingType.Variable,
            ObjectFullName = entity.Name,
            ObjectId = entity.UniqueId,
            PropertyFullName = propertyFullName,
            SubType = entity.AccessoryType.ToString()
        };

        MigrationContext.AddBinding(binding, ObjectType.Variable, legacyVariableId, newVariableName);
    }

    protected override ObjectType GetObjectType() => ObjectType.Accessory;

    private static AccessoryType GetAccessoryType(string type)
    {
        // Any type text that does not parse to the enum becomes AccessoryType.Invalid.
        return type.TryParseToEnumOrDefault(AccessoryType.Invalid);
    }

    private static string GetAccessoryName()
    {
        return "USBBarcodeReader";
    }

    protected override MigratedItem CreateResultItem(AccessoryEntity entity)
    {
        return new MigratedItem(entity.UniqueId, entity.Name, entity.AccessoryType.ToString());
    }
}
