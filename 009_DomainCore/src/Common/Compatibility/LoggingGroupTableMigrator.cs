/*
 * Moves legacy logging groups and their records from a source file into the logging database.
 * ConvertFileToEntities reads each group's property dictionary, tags the group and its children
 * with their object types, and reshapes the export settings. It then converts the dictionary to a
 * group plus a flat record list and turns them into one entity that carries its records. Groups
 * and named records are cached under legacy ids for later migrators, and the base class inserts
 * the returned entities through InsertBulkOverride. _order is shared across calls, so group
 * numbering continues over every group this instance converts.
 */
using System.Globalization;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.DataLoggingManagement;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;

namespace Domain.Core.Common.Compatibility;
#pragma warning disable 1591
/// <summary>
/// File to table migrator that loggingGroups and logging records
/// </summary>
/// <seealso cref="FileToDbMigratorBase{DataLoggingManagement.LoggingGroup, DataLoggingManagement.LoggingGroupEntity}" />
internal class LoggingGroupTableMigrator :
    FileToDbMigratorBase<LoggingGroup, LoggingGroupEntity>
{
    private readonly string _destinationDbPath;
    /// <summary>
    /// Running 1-based group order, incremented by both ConvertModelToEntity overloads.
    /// </summary>
    private int _order;

    public LoggingGroupTableMigrator(string srcFilePath, string destinationDbPath, MigrationContext migrationContext)
        : base(srcFilePath, migrationContext, new LoggingGroupSchemaConverter(migrationContext))
    {
        // A null destination path fails here, rather than later when the database context is
        // built.
        _destinationDbPath = destinationDbPath ?? throw new ArgumentNullException(nameof(destinationDbPath));
    }

    protected override DbContextBase GetDbContext()
    {
        return new LoggingDbContext(_destinationDbPath) { StoreInfo = MigrationContext?.StoreInfo };
    }

    protected override async Task<IList<LoggingGroupEntity>> ConvertFileToEntities()
    {
        var entities = new List<LoggingGroupEntity>();
        var propertyObjectFactory =
            MigrationContext.ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
        var enumDefinitionStore = MigrationContext.ServiceDependencies.ServiceProvider.GetService<IEnumDefinitionStore>();

        await foreach (var properties in ReadDataAsync().ConfigureAwait(false))
        {
            // The type tags tell the converter to build a LoggingGroup here and a LoggingRecord
            // for each child dictionary.
            properties[Constants.Type] = ObjectType.LoggingGroup.ToString();

            if (properties.TryGetValue(Constants.Children, out var children) && children is IList<object> childList)
            {
                foreach (var props in childList.OfType<IDictionary<string, object>>())
                {
                    props[Constants.Type] = ObjectType.LoggingRecord.ToString();
                }
            }

            // Runs before conversion so the converter sees the nested ExportData shape instead of
            // the flat legacy entries.
            PrepareExportData(properties);

            var converter = new LegacyDictionaryToPropertyObjectConverter(propertyObjectFactory, enumDefinitionStore,
                ConventionalModelSchemaConverter);

            var (loggingGroup, loggingRecords) = converter.CreatePropertyObjectWithFlatChildren(properties);

            CompatibilityHelper.UpdateExportWriteDataToForLegacy(MigrationContext.AfterLoadContext, loggingGroup);

            var entity = ConvertModelToEntity(loggingGroup as LoggingGroup, loggingRecords.OfType<LoggingRecord>());

            entities.Add(entity);
            var legacyId = GetLegacyId(properties);
            // Cached under the legacy id so later migrators can resolve references to this group;
            // a group with neither a group id nor records has no legacy id and is not cached.
            if (legacyId != null)
            {
                MigrationContext.Cache.AddItem(GetObjectType(), legacyId,
                    CreateMigratedItem(loggingGroup, entity));
            }
        }

        // Bindings gathered by the shared schema converter across all group conversions are added
        // once, after the loop.
        MigrationContext.AddBindings(ConventionalModelSchemaConverter.LegacyBindingConversionResult.Bindings);

        return entities;
    }

    /// <summary>
    /// Folds the flat legacy export settings into one ExportData property. Example: entries
    /// ExportData (Bool, true) and FileName "log" become ExportData whose value is [{Name: Enabled,
    /// Value: true}, the FileName entry with FullName ExportData.FileName], and the FileName entry
    /// leaves the top-level list.
    /// </summary>
    private static void PrepareExportData(IDictionary<string, object> properties)
    {
        if (!properties.TryGetValue(Constants.Properties, out var filePropertiesObject) ||
            filePropertiesObject is not IList<object> propertiesInfo)
            return;

        var exportDataValues = new List<IDictionary<string, object>>();

        propertiesInfo.OfType<IDictionary<string, object>>().ToList().ForEach(propertyInfo =>
        {
            var propertyName = propertyInfo.GetValueOrDefault(Constants.Name).ConvertToString();
            if (propertyName == "ExportData" &&
                propertyInfo.GetValueOrDefault(Constants.Type).ConvertToString() == "Bool")
            {
                var value = propertyInfo.GetValueOrDefault(Constants.Value);
                exportDataValues.Add(new Dictionary<string, object>
                {
                    { Constants.Name, "Enabled" },
                    { Constants.Value, value },
                });
                // The same list instance becomes the value, so FileName, FolderName or WriteDataTo
                // entries met before or after this one still end up inside ExportData.
                propertyInfo[Constants.Value] = exportDataValues;
            }

            if (propertyName is "FileName" or "FolderName" or "WriteDataTo")
            {
                propertyInfo[Constants.FullName] = $"ExportData.{propertyName}";
                exportDataValues.Add(propertyInfo);
            }

            // Called for every entry, but it only acts on the ExportData entry whose value has
            // just been replaced by the list.
            if (properties.TryGetValue(Constants.Name, out var loggingGroupName))
            {
                AddFileNamePropertyIfNotPresent(propertyInfo, loggingGroupName.ConvertToString());
            }
        });

        exportDataValues.ForEach(data =>
        {
            //remove them from old location and add them to new location
            propertiesInfo.RemoveFirst(x => x is IDictionary<string, object> dict && dict[Constants.Name] == data[Constants.Name]);
        });
    }

    /// <summary>
    /// Fills in defaults when the ExportData list holds no FileName or FolderName at this point in
    /// the loop. For a group named Tank1, these are FileName Tank1 and FolderName \Tank1.
    /// </summary>
    private static void AddFileNamePropertyIfNotPresent(IDictionary<string, object> propertyInfo,
        string loggingGroupName)
    {
        if (propertyInfo.GetValueOrDefault(Constants.Name).ConvertToString() != "ExportData" ||
            propertyInfo.GetValueOrDefault(Constants.Value) is not List<IDictionary<string, object>> propertyConfigs)
        {
            return;
        }

        if (!propertyConfigs.OfType<Dictionary<string, object>>().Any(prop => prop.GetValueOrDefault(Constants.Name).ConvertToString() == "FileName"))
        {
            propertyConfigs.Add(new Dictionary<string, object>()
            {
                {Constants.Name, "FileName"},
                {Constants.Value, loggingGroupName}
            });
        }

        if (!propertyConfigs.OfType<Dictionary<string, object>>().Any(prop => prop.GetValueOrDefault(Constants.Name).ConvertToString() == "FolderName"))
        {
            propertyConfigs.Add(new Dictionary<string, object>()
            {
                {Constants.Name, "FolderName"},
                {Constants.Value, $"\\{loggingGroupName}"}
            });
        }
    }

    /// <summary>
    /// Records come from both LoggingRecords and Children; those from Children are numbered from 1
    /// within each group. Every record gets the model's UniqueId as its LoggingGroupId.
    /// </summary>
    protected override LoggingGroupEntity ConvertModelToEntity(LoggingGroup model)
    {
        var entity = DataLoggingModelFactory.ConvertToEntity(model);

        // An empty UniqueId is replaced by a new Guid on the entity only; the model keeps its own
        // value.
        entity.UniqueId = model.UniqueId != Guid.Empty ? model.UniqueId : Guid.NewGuid();

        entity.LoggingRecords.AddRange(model.LoggingRecords.Select(a =>
        {
            a.LoggingGroupId = model.UniqueId;
            return DataLoggingModelFactory.ConvertToEntity(a);
        }));

        entity.Order = ++_order;

        if (model.Children != null)
        {
            //in case of new project, there will be no loggingRecords property
            var counter = 0;
            foreach (var record in model.Children.OfType<LoggingRecord>())
            {
                record.Order = ++counter;
                record.LoggingGroupId = model.UniqueId;
                entity.LoggingRecords.Add(DataLoggingModelFactory.ConvertToEntity(record));
            }
        }

        return entity;
    }

    /// <summary>
    /// Used by the file conversion with the converter's flat record list. Records with a null or
    /// empty Name are skipped and use no order number, so records named A, empty and B get orders 1
    /// and 2.
    /// </summary>
    private LoggingGroupEntity ConvertModelToEntity(LoggingGroup model, IEnumerable<LoggingRecord> records)
    {
        var entity = DataLoggingModelFactory.ConvertToEntity(model);

        entity.UniqueId = model.UniqueId != Guid.Empty ? model.UniqueId : Guid.NewGuid();

        entity.LoggingRecords.AddRange(model.LoggingRecords.Select(a =>
        {
            a.LoggingGroupId = model.UniqueId;
            return DataLoggingModelFactory.ConvertToEntity(a);
        }));

        entity.Order = ++_order;

        if (records != null)
        {
            //in case of new project, there will be no loggingRecords property
            var counter = 0;
            foreach (var record in records)
            {
                if (!string.IsNullOrEmpty(record.Name))
                {
                    record.Order = ++counter;
                    record.LoggingGroupId = model.UniqueId;
                    entity.LoggingRecords.Add(DataLoggingModelFactory.ConvertToEntity(record));
                    // Each kept record is cached under its 1-based position among the group's
                    // named records, with the group entity's UniqueId as its only related id.
                    MigrationContext.Cache.AddItem(ObjectType.LoggingRecord, new LegacyId(record.Order),
                        new MigratedItem(record.UniqueId, record.Name, null, new Guid?[] { entity.UniqueId }));
                }
            }
        }

        return entity;
    }

    protected override ObjectType GetObjectType()
    {
        return ObjectType.LoggingGroup;
    }

    /// <summary>
    /// Old files carry GroupId on the group, while newer ones carry LoggingGroupId only on each
    /// record, so the first child supplies it. Values convert with the invariant culture, so "12"
    /// gives 12; when neither is present, null is returned.
    /// </summary>
    protected override LegacyId GetLegacyId(IDictionary<string, object> properties)
    {
        //old structure
        if (properties.TryGetValue("GroupId", out var id)) return new LegacyId(Convert.ToInt64(id, CultureInfo.InvariantCulture));

        //new structure
        if (properties.TryGetValue(Constants.Children, out var children) && children is IList<object> loggingRecords
            && loggingRecords.FirstOrDefault() is IDictionary<string, object> records
            && records.TryGetValue("LoggingGroupId", out id))
            return new LegacyId(Convert.ToInt64(id, CultureInfo.InvariantCulture));

        return null;
    }

    protected override InsertOperation<LoggingGroupEntity> InsertBulkOverride(DbContextBase dbContext,
        IList<LoggingGroupEntity> entities)
    {
        // Adds the LoggingRecords navigation to the base bulk insert, so each group's records are
        // written along with it.
        return base.InsertBulkOverride(dbContext, entities)
            .Include(e => e.LoggingRecords);
    }
}
#pragma warning restore 1591
