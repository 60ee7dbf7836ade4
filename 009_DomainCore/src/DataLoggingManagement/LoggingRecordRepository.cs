/*
 * Stores logging records through the shared repository base, converting between entities and
 * models, and supplies the record-specific steps of add, update, patch, delete and export. An add
 * first loads the groups the batch refers to, plus every stored record's id and order, into a
 * RecordExistingInfo. Each record then gets its ids and group name from that object, and a final
 * hook reports each touched group as modified. Patch and delete read variable names from the
 * binding service, keyed by record unique id, not from the record table. Deletion runs entirely in
 * DeleteByIdsOverrideAsync, so the query-based delete hook throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.DataLoggingManagement
{
    internal class LoggingRecordRepository : RepositoryBase<LoggingRecord, LoggingRecordEntity>
    {
        /// <summary>
        /// Kept as an instance because ConvertToModel needs the property object factory;
        /// ConvertToEntity and UpdateEntity are called statically.
        /// </summary>
        private readonly DataLoggingModelFactory _modelFactory;

        #region Constructors

        public LoggingRecordRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // The property object factory is resolved for this repository's store.
            var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new DataLoggingModelFactory(propertyObjectFactory);
        }

        #endregion

        #region Overrides

        public override ObjectType ObjectType => ObjectType.LoggingRecord;

        public override string NamePrefix => nameof(LoggingRecord);

        protected override DbContextBase CreateDbContext()
        {
            return new LoggingDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new LoggingViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        /// <summary>
        /// Paging queries use the same view context type as CreateViewDbContext.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            return new LoggingViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override LoggingRecord ConvertToModel(LoggingRecordEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        protected override LoggingRecordEntity ConvertToEntity(LoggingRecord model)
        {
            return DataLoggingModelFactory.ConvertToEntity(model);
        }

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<LoggingRecord> records, CancellationToken cancellationToken)
        {
            // Loads only the groups whose unique ids occur in the batch, as name/id pairs keyed by
            // unique id; PrepareModelsAndChangesForAddAsync later indexes this dictionary
            // directly.
            var groups = (await dbContext.Set<LoggingGroupEntity>().AsNoTracking()
                    .Where(e => records.Select(a => a.LoggingGroupId).ToHashedSet().Contains(e.UniqueId)).Select(e => new NameIdPair { Name = e.Name, UniqueId = e.UniqueId })
                    .ToDictionaryAsync(g => g.UniqueId, cancellationToken).ConfigureAwait(false));

            var existingEntityInfo = new RecordExistingInfo(groups);
            // Scans every stored record, reading only Id and Order, so the id generator knows all
            // used numbers and MaxOrder holds the largest stored order; the work grows with table
            // size.
            await dbContext.Set<LoggingRecordEntity>().AsNoTracking().Select(e => new { e.Id, e.Order }).ForEachAsync(e =>
            {
                existingEntityInfo.IdGenerator.AddUsedNumber(e.Id);
                existingEntityInfo.MaxOrder = Math.Max(existingEntityInfo.MaxOrder, e.Order);
            }, cancellationToken).ConfigureAwait(false);

            return existingEntityInfo;
        }

        protected override Task<LoggingRecordEntity> PrepareModelsAndChangesForAddAsync(LoggingRecord record, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<LoggingRecord> results, CancellationToken cancellationToken)
        {
            var r = (RecordExistingInfo)existingEntityInfo;
            // An empty group id is rejected before the record is modified or any change is
            // recorded.
            if (record.LoggingGroupId == Guid.Empty)
                throw Exceptions.ArgumentCannotBeEmpty($"{nameof(LoggingRecord.LoggingGroupId)} for {nameof(LoggingRecord)} cannot be empty.", nameof(record));

            // A fresh unique id replaces an empty one, and also replaces any given id when the add
            // option is Empty.
            if (record.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Empty)
                record.UniqueId = Guid.NewGuid();

            // The generator, seeded with every used id from the scan, decides the final Id from
            // the requested one and the add option.
            record.Id = existingEntityInfo.IdGenerator.GetNextId(record.Id, operationOptions.AddOperationOption);
            // Throws KeyNotFoundException when the group id matched no stored group, because only
            // existing groups were loaded.
            record.LoggingGroupName = r.Groups[record.LoggingGroupId].Name;
            // VariableName is listed as changed in addition to the properties FromPropertyObject
            // collects.
            var info = ChangeInfo.FromPropertyObject(record, null);
            info.PropertyFullNames.Add(nameof(LoggingRecord.VariableName));
            results.Changes.Add(ChangeType.Added, info);
            // Conversion comes last so the entity carries the new UniqueId, Id and
            // LoggingGroupName.
            return Task.FromResult(ConvertToEntity(record));
        }

        protected override Task OnModelPreparationCompletedForAddAsync(ExistingEntityInfo existingEntityInfo, ChangeResult<LoggingRecord> results)
        {
            // Runs once after all records are prepared, so each loaded group gets one Modified
            // entry however many records it received.
            PushGroupsToCacheAndAddChanges(existingEntityInfo.Cast<RecordExistingInfo>().Groups.Values, results);
            return base.OnModelPreparationCompletedForAddAsync(existingEntityInfo, results);
        }

        /// <summary>
        /// Shared by add and delete: adds one Modified change per group, flagging only
        /// LoggingRecordCount.
        /// </summary>
        private static void PushGroupsToCacheAndAddChanges(ICollection<NameIdPair> groups, ChangeResult<LoggingRecord> results)
        {
            results.Changes.AddRange(ChangeType.Modified, groups.Select(g =>
            {
                var info = new ChangeInfo(ObjectType.LoggingGroup, g.UniqueId, g.Name);
                info.PropertyFullNames.Add(nameof(LoggingGroup.LoggingRecordCount));
                return info;
            }));
        }

        protected override async Task<PatchEntityInfo<LoggingRecordEntity, LoggingRecord>> GetExistingEntityInfoForPatchAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Patching works on current models built from the table plus binding-derived variable
            // names.
            return new PatchEntityInfo<LoggingRecordEntity, LoggingRecord>(await GetModelsAsync(uniqueIds, dbContext, cancellationToken).ConfigureAwait(false));
        }

        protected override ChangeInfo CreateChangeInfo(LoggingRecord model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        private async Task<IDictionary<Guid, ModelPair<LoggingRecord, LoggingRecordEntity>>> GetModelsAsync(ICollection<Guid> uniqueIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Variable names are fetched first because the projection below does not read them
            // from the table.
            var recordVariableNameMap = await GetLoggingRecordVariableMapAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            var entities = new Dictionary<Guid, ModelPair<LoggingRecord, LoggingRecordEntity>>();

            // Only these fields are filled, with the group name taken through the navigation;
            // requested ids with no row are simply absent from the result.
            await dbContext.Set<LoggingRecordEntity>().AsNoTracking()
                .Where(e => uniqueIds.Contains(e.UniqueId)).Select(e => new LoggingRecordEntity { UniqueId = e.UniqueId, Order = e.Order, Id = e.Id, LoggingGroupId = e.LoggingGroupId, LoggingGroupName = e.LoggingGroup.Name }).ForEachAsync(e =>
                {
                    // A record without a binding gets a null VariableName.
                    e.VariableName = recordVariableNameMap.GetValueOrDefault(e.UniqueId);
                    entities.Add(e.UniqueId, new ModelPair<LoggingRecord, LoggingRecordEntity>(ConvertToModel(e), e));
                }, cancellationToken).ConfigureAwait(false);

            return entities;
        }

        private async Task<Dictionary<Guid, string>> GetLoggingRecordVariableMapAsync(ICollection<Guid> uniqueIds, CancellationToken cancellationToken)
        {
            uniqueIds = uniqueIds.ToSearchableCollection();

            // Matches bindings of this object type whose object id is requested and maps the
            // target's object id to the binding text. Null text becomes an empty string, so a
            // bound record maps to "" while an unbound one is absent. ToDictionary throws if two
            // bindings share a target id.
            var result = (await GetBindingService().GetByTargetFilterAsync(b => b.ObjectType == ObjectType && uniqueIds.Contains(b.ObjectId), null, b => new NameIdPair
            {
                UniqueId = b.BindingTarget.ObjectId,
                Name = b.BindingText
            }, cancellationToken).ConfigureAwait(false)).ToDictionary(b => b.UniqueId, b => b.Name ?? string.Empty);

            return result;
        }


        protected override Task<LoggingRecordEntity> PrepareModelsAndChangesForUpdateAsync(LoggingRecord model, LoggingRecordEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<LoggingRecordEntity> existingEntityInfo, ChangeResult<LoggingRecord> patchResult, CancellationToken cancellationToken)
        {
            // The whole model is reported as modified before the entity is updated from it.
            patchResult.Changes.Add(ChangeType.Modified, CreateChangeInfo(model));
            // UpdateEntity's return value replaces the entity that is returned.
            entity = DataLoggingModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override Task<LoggingRecordEntity> PrepareModelsAndPatchResultsAsync(LoggingRecordEntity entity, LoggingRecord model, PatchEntityInfo<LoggingRecordEntity, LoggingRecord> existingEntityInfo, IPatch<LoggingRecord> patch, ChangeResult<LoggingRecord> patchResults)
        {
            // Takes the first VariableName operation; if its value is not a BindingValue, the cast
            // yields null and the operation is ignored here. For example, operations [Order,
            // VariableName=BindingValue] set model.VariableName.
            var variableNamePatch = patch.Operations.Where(p => p.Path == nameof(LoggingRecord.VariableName)).Select(p => p.Value as BindingValue).FirstOrDefault();
            if (variableNamePatch != null)
                model.VariableName = variableNamePatch;

            // Other binding changes are prepared by the helper; the entity is returned unchanged.
            PatchHelper.PreparePatchesForBindings(model, patch, patchResults);
            return Task.FromResult(entity);
        }

        #endregion

        #region Invalidators

        protected override async Task<ChangeResult<LoggingRecord>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // Names must be read before the delete, while the bindings still identify the records.
            var recordVariableNameMap = await GetLoggingRecordVariableMapAsync(uniqueIds, cancellationToken).ConfigureAwait(false);
            var results = CreatePatchResult();
            var groupIds = new HashSet<Guid>();

            // Each found record yields a Deleted change named from its group and variable name,
            // for example "GroupA" and "Temp" combined, and records its group id. Ids with no row
            // produce no change.
            await dbContext.Set<LoggingRecordEntity>().AsNoTracking().Where(e => uniqueIds.Contains(e.UniqueId)).Select(e => new
                {
                    e.UniqueId,
                    e.LoggingGroupId,
                    GroupName = e.LoggingGroup.Name
                }).ForEachAsync(e =>
                {
                    var variableName = recordVariableNameMap.GetValueOrDefault(e.UniqueId);
                    var name = PropertyObjectExtensions.CombineNames(e.GroupName, variableName);
                    results.Changes.Add(ChangeType.Deleted, new ChangeInfo(ObjectType, null, e.UniqueId, name, e.LoggingGroupId));
                    groupIds.Add(e.LoggingGroupId);
                }, cancellationToken).ConfigureAwait(false);

            // The delete runs only after the rows have been read for change info.
            await dbContext.DeleteByIdsAsync<LoggingRecordEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);
            // Groups are re-read after the delete; a group id no longer stored yields no entry.
            var groups = await dbContext.Set<LoggingGroupEntity>().AsNoTracking().Where(g => groupIds.Contains(g.UniqueId)).Select(g => new NameIdPair { Name = g.Name, UniqueId = g.UniqueId }).ToListAsync(cancellationToken).ConfigureAwait(false);
            PushGroupsToCacheAndAddChanges(groups, results);
            return results;
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<LoggingRecordEntity> deleteQuery)
        {
            // The base's query-based delete path is never reached because DeleteByIdsOverrideAsync
            // handles deletion.
            throw Exceptions.NotSupported($"{nameof(DeleteByIdsOverrideAsync)} is overriden.");
        }

        #endregion

        #region ForFileExport

        protected override IAsyncEnumerable<LoggingRecord> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // A full name is group name, a dot, then record Name, so "GroupA.Temp" matches record
            // Temp in GroupA; results come in Order and are converted with their bindings.
            return dbContext.Set<LoggingRecordEntity>().AsNoTracking().Where(e => fullNames.Contains(e.LoggingGroupName + "." + e.Name)).OrderBy(e => e.Order)
                .AsAsyncEnumerable().Select(ConvertToModelWithBindings, cancellationToken);
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            var query = dbContext.Set<LoggingRecordEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId));
            // Metadata names join the stored LoggingGroupName and VariableName columns with a dot;
            // the result is keyed by unique id.
            return query.Select(x => new ObjectMetadata(ObjectType.LoggingRecord, null, x.UniqueId, x.LoggingGroupName + "." + x.VariableName, x.LoggingGroupId)).ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }

        #endregion

        #region Classes

        /// <summary>
        /// Carries the batch's groups from GetExistingEntityInfoForAddAsync to the per-record step
        /// and the completion hook, which cast the base type back to this one.
        /// </summary>
        private sealed class RecordExistingInfo : ExistingEntityInfo
        {
            public IDictionary<Guid, NameIdPair> Groups { get; }

            public RecordExistingInfo(IDictionary<Guid, NameIdPair> groups)
            {
                Groups = groups;
            }
        }

        #endregion
    }
}
