/*
 * Stores logging groups and their child logging records through the shared repository base,
 * converting between models and entities with a data-logging model factory. An add first scans
 * every stored group and record for used names, ids and highest orders. It then gives each new
 * group and its records GUIDs, unique names, ids and orders, and bulk-inserts the groups with
 * their records. Reads can attach child records: groups are buffered, then one ordered query loads
 * their records and fills in binding values. Renaming a group also reports its records as
 * modified, because a record's full name contains the group name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.DataLoggingManagement;

internal class LoggingGroupRepository : RepositoryBase<LoggingGroup, LoggingGroupEntity>
{
    /// <summary>
    /// One factory serves every conversion here, for groups and for the records attached during
    /// reads and writes.
    /// </summary>
    private readonly DataLoggingModelFactory _modelFactory;

    public LoggingGroupRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
    {
        // The property object factory is resolved for this repository's store, so the models it
        // creates belong to that store.
        var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);

        this._modelFactory = new DataLoggingModelFactory(propertyObjectFactory);
    }

    public override ObjectType ObjectType => ObjectType.LoggingGroup;

    public override string NamePrefix => "LoggingGroup";

    /// <summary>
    /// Building a model goes through the instance factory because it needs the property object
    /// factory; building an entity uses the static method.
    /// </summary>
    protected override LoggingGroup ConvertToModel(LoggingGroupEntity entity) => this._modelFactory.ConvertToModel(entity);

    protected override LoggingGroupEntity ConvertToEntity(LoggingGroup model) => DataLoggingModelFactory.ConvertToEntity(model);

    protected override DbContextBase CreateDbContext()
    {
        var dbContext = new LoggingDbContext(this.DbFullPath);
        // The context gets the store info after construction, so queries through it run against
        // the same store as this repository.
        dbContext.StoreInfo = this.StoreInfo;
        return dbContext;
    }

    protected override void PushToCache(ICollection<LoggingGroup> objects)
    {
        base.PushToCache(objects);
        // Records are cached under their own object type next to their groups, so later lookups by
        // record can find them.
        PushToCache(objects.SelectMany(c => c.LoggingRecords), ObjectType.LoggingRecord);
    }

    /// <summary>
    /// Runs once per add batch, and the same info object is passed to every group in that batch, so
    /// ids, names and orders handed out earlier are never reused later in the batch.
    /// </summary>
    protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<LoggingGroup> models, CancellationToken cancellationToken)
    {
        var loggingGroupExistingEntityInfo = new LoggingGroupExistingEntityInfo();

        await foreach (var entity in dbContext.Set<LoggingGroupEntity>()
                           .AsNoTracking()
                           .Select(e => new { e.Id, e.Name, e.Order })
                           .AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            loggingGroupExistingEntityInfo.NameGenerator.AddUsedName(entity.Name);
            loggingGroupExistingEntityInfo.IdGenerator.AddUsedNumber(entity.Id);
            // The group maximum is kept in the base info; the record maximum below is the part
            // this repository adds.
            loggingGroupExistingEntityInfo.MaxOrder = Math.Max(loggingGroupExistingEntityInfo.MaxOrder, entity.Order);
        }

        await foreach (var entity in dbContext.Set<LoggingRecordEntity>()
                           .AsNoTracking()
                           .Select(e => new { e.Id, e.Order })
                           .AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            loggingGroupExistingEntityInfo.RecordIdGenerator.AddUsedNumber(entity.Id);
            loggingGroupExistingEntityInfo.RecordMaxOrder = Math.Max(loggingGroupExistingEntityInfo.RecordMaxOrder, entity.Order);
        }

        return loggingGroupExistingEntityInfo;
    }

    protected override Task<LoggingGroupEntity> PrepareModelsAndChangesForAddAsync(LoggingGroup group, AddOperationOptions operationOptions,
        ExistingEntityInfo existingEntityInfo, ChangeResult<LoggingGroup> results, CancellationToken cancellationToken)
    {
        // A record is given a GUID only when it has none, unless the options force new ones for
        // everything.
        if (group.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.ForceAssignNewGuid)
        {
            group.UniqueId = Guid.NewGuid();
        }

        // Emptiness is checked before the generator fills in a name, so default folder and file
        // names are set only for groups that arrived unnamed. For a generated name G, FolderName
        // becomes "\G" and FileName becomes "G".
        var setDataLoggingName = PrimitiveValueConverter.IsEmpty(group.Name);
        group.Name = existingEntityInfo.NameGenerator.GetNextName(group.Name, GetNamePrefix(group), operationOptions.AddOperationOption);
        if (setDataLoggingName)
        {
            group.FolderName = "\\" + group.Name;
            group.FileName = group.Name;
        }

        group.Id = existingEntityInfo.IdGenerator.GetNextId(group.Id, operationOptions.AddOperationOption);

        // The group's change is added before its records' changes, so each group comes first in
        // the change list.
        results.Changes.Add(ChangeType.Added, this.CreateChangeInfo(group));

        // The cast holds because GetExistingEntityInfoForAddAsync in this class creates this
        // subtype.
        var loggingGroupExistingEntityInfo = (LoggingGroupExistingEntityInfo)existingEntityInfo;
        foreach (var loggingRecord in group.LoggingRecords)
        {
            if (loggingRecord.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.ForceAssignNewGuid)
            {
                loggingRecord.UniqueId = Guid.NewGuid();
            }

            // Runs after the group's GUID and name are final, so each record points to the values
            // that will be stored.
            loggingRecord.LoggingGroupId = group.UniqueId;
            loggingRecord.LoggingGroupName = group.Name;

            loggingRecord.Id = loggingGroupExistingEntityInfo.RecordIdGenerator.GetNextId(loggingRecord.Id, operationOptions.AddOperationOption);
            // An Order of 0 counts as unset, and forcing new GUIDs also renumbers. The counter is
            // shared across the batch: with RecordMaxOrder 7, two unordered records get 8 and 9,
            // and the next group's records continue at 10.
            if (loggingRecord.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.ForceAssignNewGuid)
            {
                loggingRecord.Order = ++loggingGroupExistingEntityInfo.RecordMaxOrder;
            }

            this.PrepareBindingInfos(loggingRecord, results, false);

            results.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(loggingRecord));
        }

        // Conversion comes last so the entity carries every GUID, name, id and order assigned
        // above.
        return Task.FromResult(this.ConvertToEntity(group));
    }

    protected override InsertOperation<LoggingGroupEntity> InsertBulkOverride(DbContext dbContext, IList<LoggingGroupEntity> entities) =>
        base.InsertBulkOverride(dbContext, entities).Include(e => e.LoggingRecords);

    protected override Task<LoggingGroupEntity> PrepareModelsAndChangesForUpdateAsync(LoggingGroup model, LoggingGroupEntity entity, AddOperationOptions operationOptions,
        UpdateEntityInfo<LoggingGroupEntity> existingEntityInfo, ChangeResult<LoggingGroup> patchResult, CancellationToken cancellationToken)
    {
        // A full update is recorded as one Replaced change for the whole group; the tracked entity
        // is then overwritten from the model.
        patchResult.Changes.Add(ChangeType.Replaced, this.CreateChangeInfo(model));

        entity = DataLoggingModelFactory.UpdateEntity(entity, model);

        return Task.FromResult(entity);
    }

    protected override Task<LoggingGroupEntity> PrepareModelsAndPatchResultsAsync(LoggingGroupEntity entity, LoggingGroup model,
        PatchEntityInfo<LoggingGroupEntity, LoggingGroup> existingEntityInfo, IPatch<LoggingGroup> patch, ChangeResult<LoggingGroup> patchResults)
    {
        // Patches are applied to the model first, and the helper records their changes; the entity
        // is then rebuilt from the patched model.
        PatchHelper.ApplyPatches<LoggingGroup>(model, patch, () => this.CreateChangeInfo(model), patchResults);
        entity = DataLoggingModelFactory.UpdateEntity(entity, model);
        return Task.FromResult(entity);
    }

    protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<LoggingGroup>> patches, ChangeResult<LoggingGroup> patchResult)
    {
        // Only patches that touch Name are selected, so records are re-reported only for groups
        // that were actually renamed.
        var renamedLoggingGroupIds = patches
            .Where(p => p.Operations.Any(o => o.Path == nameof(LoggingGroup.Name)))
            .Select(patch => patch.ObjectId).ToHashedSet();
        if (renamedLoggingGroupIds.Any())
        {
            // A separate view context is opened and disposed here instead of using the caller's
            // context.
            var dbContext = new LoggingViewDbContext(this.DbFullPath);
            dbContext.StoreInfo = this.StoreInfo;

            await using (dbContext.ConfigureAwait(false))
            {
                // Each record's change info uses a full name made from its stored group name, a
                // dot and its variable name, and carries the group id.
                await patchResult.AdditionalChanges.AddRangeAsync(ChangeType.Modified, dbContext.Set<LoggingRecordEntity>().AsNoTracking()
                    .Where(entity => renamedLoggingGroupIds.Contains(entity.LoggingGroupId))
                    .Select(entity => new ChangeInfo(ObjectType.LoggingRecord, null, entity.UniqueId, entity.LoggingGroupName + "." + entity.VariableName,
                        entity.LoggingGroupId)).AsAsyncEnumerable()).ConfigureAwait(false);
            }
        }
    }

    protected override ChangeInfo CreateChangeInfo(LoggingGroup model) => ChangeInfo.FromPropertyObject(model);

    protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<LoggingGroupEntity> deleteQuery) =>
        deleteQuery.Select(e => new ChangeInfo(this.ObjectType, null, e.UniqueId, e.Name));

    protected override IAsyncEnumerable<LoggingGroup> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
    {
        var loggingGroups = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
        // A null id list passes -1, which FillRecordsAsync treats as an unknown count.
        return options.IncludeChildren ? this.FillRecordsAsync(loggingGroups, dbContext, ids?.Count ?? -1, cancellationToken) : loggingGroups;
    }

    protected override IAsyncEnumerable<LoggingGroup> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
    {
        var loggingGroups = base.GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken);
        return options.IncludeChildren ? this.FillRecordsAsync(loggingGroups, dbContext, fullNames.Count, cancellationToken) : loggingGroups;
    }

    protected override IAsyncEnumerable<LoggingGroup> GetByFilterOverrideAsync(Expression<Func<LoggingGroup, bool>> predicate, DbContext dbContext,
        GetOptions options, CancellationToken cancellationToken)
    {
        var loggingGroups = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
        return options.IncludeChildren ? this.FillRecordsAsync(loggingGroups, dbContext, -1, cancellationToken) : loggingGroups;
    }

    /// <summary>
    /// The whole source must be read before anything is yielded, because the records for all groups
    /// come from one query. Groups are yielded in the order first seen, and each UniqueId is
    /// yielded once.
    /// </summary>
    private async IAsyncEnumerable<LoggingGroup> FillRecordsAsync(IAsyncEnumerable<LoggingGroup> loggingGroups, DbContext dbContext, int expectedCount,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The capacity is only a hint; -1 or 0 becomes 1.
        var loggingGroupsList = new List<LoggingGroup>(Math.Max(1, expectedCount));
        var loggingGroupsDictionary = new Dictionary<Guid, LoggingGroup>();

        await loggingGroups.ForEachAsync(g =>
        {
            // Comparing counts before and after the indexer assignment tells whether the UniqueId
            // is new, without a second lookup.
            var oldCount = loggingGroupsDictionary.Count;
            loggingGroupsDictionary[g.UniqueId] = g;
            if (oldCount != loggingGroupsDictionary.Count)
            {
                loggingGroupsList.Add(g);
            }
        }, cancellationToken: cancellationToken).ConfigureAwait(false);

        await this.FillRecordsAsync(loggingGroupsDictionary, dbContext, cancellationToken).ConfigureAwait(false);

        foreach (var loggingGroup in loggingGroupsList)
        {
            yield return loggingGroup;
        }
    }

    private async Task FillRecordsAsync(IDictionary<Guid, LoggingGroup> loggingGroups, DbContext dbContext, CancellationToken cancellationToken)
    {
        var bindingQueryProvider = this.GetBindingQueryProvider();
        // Loads records for every buffered group in one query, ordered by Order, so each group's
        // list is filled in ascending order.
        await foreach (var entity in dbContext.Set<LoggingRecordEntity>().AsNoTracking().Where(e => loggingGroups.Keys.Contains(e.LoggingGroupId)).OrderBy(e => e.Order)
                           .AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // The key is always present because the query filters on the same keys.
            var loggingGroup = loggingGroups[entity.LoggingGroupId];
            // The entity takes the loaded group's name before conversion, so the record model
            // shows that group name.
            entity.LoggingGroupName = loggingGroup.Name;

            var loggingRecord = this._modelFactory.ConvertToModel(entity);

            // Bindings are looked up by the record's UniqueId as target, and values are filled in
            // only when at least one binding exists.
            var bindings = bindingQueryProvider.GetByTargetId(loggingRecord.UniqueId);
            if (bindings.Count > 0)
            {
                ServiceHelper.FillBindingValues(loggingRecord, bindings);
            }

            loggingGroup.LoggingRecords.Add(loggingRecord);
        }
    }

    protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken) =>
        dbContext.Set<LoggingGroupEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId))
            .Select(x => new ObjectMetadata(this.ObjectType, null, x.UniqueId, x.Name)).ToDictionaryAsync(x => x.UniqueId, cancellationToken);

    internal IAsyncEnumerable<ChildrenCountInfo> GetRecordCountByGroupAsync(ICollection<Guid> groupIds)
    {
        // The check is outside the iterator, so a null argument fails at the call and not on first
        // enumeration.
        if (groupIds == null)
        {
            throw new ArgumentNullException(nameof(groupIds));
        }

        return this.GetRecordCountByGroupCoreAsync(groupIds);
    }

    private async IAsyncEnumerable<ChildrenCountInfo> GetRecordCountByGroupCoreAsync(ICollection<Guid> groupIds)
    {
        // The iterator owns this context; it is disposed when enumeration finishes or the
        // enumerator is disposed.
        var dbContext = this.CreateDbContext();
        await using (dbContext.ConfigureAwait(false))
        {
            // The record count is evaluated per group in the query, and requested ids with no
            // group produce no entry.
            await foreach (var countInfo in dbContext.Set<LoggingGroupEntity>().AsQueryable().Where(e => groupIds.Contains(e.UniqueId))
                               .Select(e => new ChildrenCountInfo(e.UniqueId, e.Name, e.LoggingRecords.Count)).AsAsyncEnumerable()
                               .ConfigureAwait(false))
            {
                yield return countInfo;
            }
        }
    }

    /// <summary>
    /// Adds the record counters to the shared add info, so one scan serves both groups and records.
    /// </summary>
    private sealed class LoggingGroupExistingEntityInfo : ExistingEntityInfo
    {
        /// <summary>
        /// Starts at 0, so in an empty store the first unordered record gets order 1.
        /// </summary>
        public long RecordMaxOrder { get; set; }
        public UniqueLongGenerator RecordIdGenerator { get; } = new UniqueLongGenerator(1);
    }
}
