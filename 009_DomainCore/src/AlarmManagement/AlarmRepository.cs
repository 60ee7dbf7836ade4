/*
 * Stores alarms in SQLite through EF Core, converting between AlarmObject models and AlarmEntity
 * rows, and plugs alarm-specific behavior into the base repository's hooks. Reads by ids, names,
 * filter or page all pass through FillVariableInfoAsync, which buffers the results, collects the
 * source object ids of variable bindings and hands them to AlarmRepoHelper before yielding the
 * alarms in their original order. Adds first load group names, used ids and the largest Order, and
 * then prepare each alarm from that shared state. Updates load entities together with their
 * VariableName binding text, deletes record Removed changes before removing rows, and a raw SQL
 * query estimates storage size.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using System.Data.Common;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Domain.Core.AlarmManagement
{
    class AlarmRepository : RepositoryBase<AlarmObject, AlarmEntity>
    {
        /// <summary>
        /// Built once in the constructor from the store's property object factory and used only for
        /// entity-to-model conversion; model-to-entity conversion goes through the static
        /// AlarmObjectFactory.ConvertToEntity.
        /// </summary>
        private readonly AlarmObjectFactory _modelFactory;

        public AlarmRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // The factory is resolved for this storeInfo, so each repository instance converts
            // models for its own store.
            var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);

            _modelFactory = new AlarmObjectFactory(propertyObjectFactory);
        }

        public override ObjectType ObjectType => ObjectType.Alarm;

        public override string NamePrefix => "Alarm";

        protected override AlarmObject ConvertToModel(AlarmEntity entity)
            => _modelFactory.ConvertToModel(entity);

        protected override AlarmEntity ConvertToEntity(AlarmObject model)
            => AlarmObjectFactory.ConvertToEntity(model);

        protected override DbContextBase CreateDbContext()
            => new AlarmDbContext(DbFullPath) { StoreInfo = StoreInfo };

        /// <summary>
        /// View reads and paging reads share the same AlarmViewDbContext type.
        /// </summary>
        protected override DbContextBase CreateViewDbContext()
            => CreatePagingDbContext();

        protected override DbContextBase CreatePagingDbContext()
            => new AlarmViewDbContext(DbFullPath) { StoreInfo = StoreInfo };

        protected override IAsyncEnumerable<AlarmObject> GetByNamesOverrideAsync(ICollection<string> fullNames,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // A full name is matched as group name, a dot, then alarm name; for example, Name
            // "High" in group "Tank1" matches "Tank1.High". Rows come back sorted by Order, and
            // fullNames.Count only sizes the output buffer.
            var alarms = dbContext.Set<AlarmEntity>()
                                  .AsNoTracking()
                                  .Where(e => fullNames.Contains(e.AlarmGroupName + "." + e.Name))
                                  .OrderBy(e => e.Order)
                                  .AsAsyncEnumerable()
                                  .Select(ConvertToModelWithBindings, cancellationToken);

            return FillVariableInfoAsync(alarms, fullNames.Count, cancellationToken);
        }

        protected override async Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds,
            DbContext dbContext, CancellationToken cancellationToken)
        {
            // Names that match no row are simply absent from the result. A repeated UniqueId would
            // make ToDictionaryAsync throw. The type string is the AlarmRecordType enum name.
            var metadataMap = await dbContext.Set<AlarmEntity>()
                                 .AsNoTracking()
                                 .Where(a => objectIds.Contains(a.UniqueId))
                                 .Select(a => new ObjectMetadata(ObjectType.Alarm,
                                                                 a.AlarmRecordType.ToString(),
                                                                 a.UniqueId,
                                                                 a.AlarmGroupName + '.' + a.Name,
                                                                 a.AlarmGroupId)
                                        )
                                 .ToDictionaryAsync(x => x.UniqueId, cancellationToken)
                                 .ConfigureAwait(false);

            return metadataMap;
        }

        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext,
            IList<AlarmObject> alarms, CancellationToken cancellationToken)
        {
            // Group ids are deduplicated so each referenced group is queried once; groups missing
            // from the database are left out of the map.
            var groupIds = alarms.Select(a => a.AlarmGroupId).ToHashedSet();
            var groupNames = await dbContext.Set<AlarmGroupEntity>()
                                      .AsNoTracking()
                                      .Where(g => groupIds.Contains(g.UniqueId))
                                      .Select(e => new { e.UniqueId, e.Name })
                                      .ToDictionaryAsync(e => e.UniqueId, e => e.Name, cancellationToken)
                                      .ConfigureAwait(false);

            var existingInfo = new AlarmExistingInfo(groupNames);

            var idAndOrders = dbContext.Set<AlarmEntity>()
                                       .AsNoTracking()
                                       .Select(e => new { e.Id, e.Order })
                                       .AsAsyncEnumerable();
            // The whole alarm table is scanned rather than just this batch, because id uniqueness
            // and the running maximum Order apply across all alarms.
            await foreach (var alarmInfo in idAndOrders.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingInfo.IdGenerator.AddUsedNumber(alarmInfo.Id);
                existingInfo.MaxOrder = Math.Max(existingInfo.MaxOrder, alarmInfo.Order);
            }

            return existingInfo;
        }

        protected override Task<AlarmEntity> PrepareModelsAndChangesForAddAsync(AlarmObject alarm,
            AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo,
            ChangeResult<AlarmObject> results, CancellationToken cancellationToken)
        {
            // The cast holds because GetExistingEntityInfoForAddAsync always returns an
            // AlarmExistingInfo.
            var ids = (AlarmExistingInfo)existingEntityInfo;

            // Checked before any id is assigned, so a rejected alarm consumes no number from the
            // generator.
            if (alarm.AlarmGroupId == Guid.Empty)
                throw Exceptions.ArgumentCannotBeEmpty("AlarmGroupId for alarm cannot be empty.", nameof(alarm));

            // An Overwrite add always gets a fresh UniqueId, even when the incoming alarm already
            // had one.
            if (alarm.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Overwrite)
            {
                alarm.UniqueId = Guid.NewGuid();
            }
            // The generator already knows every Id in the table from the add scan, so the
            // requested Id and the add option decide whether it is kept or replaced.
            alarm.Id = existingEntityInfo.IdGenerator.GetNextId(alarm.Id, operationOptions.AddOperationOption);

            // The name must be set before conversion so the entity carries it. A group id missing
            // from the database throws KeyNotFoundException here.
            alarm.AlarmGroupName = ids.GroupNames[alarm.AlarmGroupId];
            var alarmEntity = ConvertToEntity(alarm);

            var changeInfo = ChangeInfo.FromPropertyObject(alarm);
            // The Added change lists VariableName in addition to whatever FromPropertyObject
            // records.
            changeInfo.PropertyFullNames.Add("VariableName");
            results.Changes.Add(ChangeType.Added, changeInfo);

            return Task.FromResult(alarmEntity);
        }

        protected override ChangeInfo CreateChangeInfo(AlarmObject model)
            => ChangeInfo.FromPropertyObject(model);

        protected override IQueryable<AlarmEntity> BuildQueryForPatchEntity(IQueryable<AlarmEntity> queryable)
        {
            // The group name is read through the AlarmGroup navigation instead of the row's own
            // column. Properties not listed, including VariableName, stay at their defaults;
            // GetEntitiesAsync fills VariableName afterward.
            return queryable.Select(e => new AlarmEntity
            {
                AlarmGroupId = e.AlarmGroupId,
                AlarmGroupName = e.AlarmGroup.Name,
                AlarmType = e.AlarmType,
                AlarmRecordType = e.AlarmRecordType,
                Deadband = e.Deadband,
                Id = e.Id,
                IsOnTrigger = e.IsOnTrigger,
                Message = e.Message,
                Name = e.Name,
                Order = e.Order,
                Parameter = e.Parameter,
                Severity = e.Severity,
                UniqueId = e.UniqueId,
                Value = e.Value,
            });
        }

        private async IAsyncEnumerable<AlarmEntity> GetEntitiesAsync(ICollection<Guid> uniqueIds, DbContext dbContext,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The binding map is loaded before the entity query starts streaming, so it is
            // complete while the rows are read.
            var variableMap = await GetAlarmVariableMapAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            var alarms = dbContext.Set<AlarmEntity>().AsNoTracking().Where(e => uniqueIds.Contains(e.UniqueId));
            alarms = BuildQueryForPatchEntity(alarms);

            var list = alarms.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false);
            await foreach (var entity in list)
            {
                // Alarms with no VariableName binding get null.
                entity.VariableName = variableMap.GetValueOrDefault(entity.UniqueId);
                yield return entity;
            }
        }

        private async Task<Dictionary<Guid, string>> GetAlarmVariableMapAsync(ICollection<Guid> uniqueIds, CancellationToken cancellationToken)
        {
            // Each value is a collection of bindings keyed by property name; only the VariableName
            // binding is kept, keyed by its target's object id, and a later binding for the same
            // target overwrites an earlier one.
            var bindings = await GetBindingService().GetBindingsByObjectIdsAsync(uniqueIds, cancellationToken).ConfigureAwait(false);
            var alarmVariableNameMap = new Dictionary<Guid, string>();
            foreach (var collection in bindings.Values)
            {
                if (collection.TryGetValue(nameof(AlarmObject.VariableName), out var binding))
                {
                    alarmVariableNameMap[binding.BindingTarget.ObjectId] = binding.BindingText;
                }
            }

            return alarmVariableNameMap;
        }

        protected override IAsyncEnumerable<AlarmObject> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext,
            GetOptions options, CancellationToken cancellationToken)
        {
            var alarms = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            // A null ids collection gives a buffer size hint of 0, which FillVariableInfoAsync
            // raises to 1.
            return FillVariableInfoAsync(alarms, ids?.Count ?? 0, cancellationToken);
        }

        protected override IAsyncEnumerable<AlarmObject> GetByFilterOverrideAsync(System.Linq.Expressions.Expression<Func<AlarmObject, bool>> predicate,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var alarms = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            // With no known count, default (0) is passed and the buffer starts at capacity 1.
            return FillVariableInfoAsync(alarms, default, cancellationToken);
        }

        protected override IAsyncEnumerable<AlarmObject> GetByPageOverrideAsync(PageRequest pageRequest,
            DbContext dbContext, PaginationQueryString paginationQueryString, CancellationToken cancellationToken)
        {
            var alarms = base.GetByPageOverrideAsync(pageRequest, dbContext, paginationQueryString, cancellationToken);
            return FillVariableInfoAsync(alarms, default, cancellationToken);
        }

        protected override Task<AlarmEntity> PrepareModelsAndPatchResultsAsync(AlarmEntity entity, AlarmObject model,
            PatchEntityInfo<AlarmEntity, AlarmObject> existingEntityInfo,
            IPatch<AlarmObject> patch, ChangeResult<AlarmObject> patchResults)
        {
            //for alarm, we will set binding data directly.
            var variableNameBinding = patch.Operations.Where(p => p.Path == nameof(AlarmObject.VariableName))
                                   .Select(p => p.Value as BindingValue)
                                   .FirstOrDefault();

            if (variableNameBinding != null)
            {
                model.VariableName = variableNameBinding;
            }

            // Binding patches are prepared before ApplyTo so the bound VariableName set above is
            // in place when the patch runs.
            PatchHelper.PreparePatchesForBindings(model, patch, patchResults);
            patch.ApplyTo(model);

            //for alarm, one change record for one alarm, no multiple records like variable.
            var changeInfo = ChangeInfo.FromPropertyObject(model);
            patchResults.Changes.Add(ChangeType.Updated, changeInfo);
            // Each patched path is appended to the single Updated record. A patch to AlarmType
            // also raises a NameChanged record for "Name", because the alarm's displayed name is
            // combined from the alarm type, as in DeleteByIdsOverrideAsync.
            foreach (var patchPath in patch.Operations.Select(p => p.Path))
            {
                if (patchPath == nameof(AlarmObject.AlarmType))
                {
                    var nameChange = ChangeInfo.FromPropertyObject(model);
                    nameChange.PropertyFullNames.Add("Name");
                    patchResults.Changes.Add(ChangeType.NameChanged, nameChange);
                }

                changeInfo.PropertyFullNames.Add(patchPath);
            }

            // The entity is rebuilt from the patched model, so the stored row reflects every
            // applied operation.
            entity = AlarmObjectFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override async Task<UpdateEntityInfo<AlarmEntity>> GetExistingEntityInfoForUpdateAsync(ICollection<Guid> uniqueIds, DbContextBase dbContext, CancellationToken cancellationToken)
        {
            // Entities are keyed by UniqueId and already carry their VariableName binding text
            // from GetEntitiesAsync.
            var entities = await GetEntitiesAsync(uniqueIds, dbContext, cancellationToken).ToDictionaryAsync(e => e.UniqueId, cancellationToken: cancellationToken).ConfigureAwait(false);
            return new UpdateEntityInfo<AlarmEntity>(entities);
        }

        protected override Task<AlarmEntity> PrepareModelsAndChangesForUpdateAsync(AlarmObject model, AlarmEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<AlarmEntity> existingEntityInfo, ChangeResult<AlarmObject> patchResult, CancellationToken cancellationToken)
        {
            // Unlike patching, a full update records one Updated change with no extra property
            // paths.
            patchResult.Changes.Add(ChangeType.Updated, CreateChangeInfo(model));
            entity = AlarmObjectFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override async Task<ChangeResult<AlarmObject>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds,
    DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            var changes = CreatePatchResult();

            // Binding text has to be read before deletion, since it is needed to build the removed
            // alarms' names.
            var alarmVariableNameMap = await GetAlarmVariableMapAsync(uniqueIds, cancellationToken).ConfigureAwait(false);

            // Change records are collected from the rows before they are deleted; ids that match
            // no row produce no Removed record.
            await dbContext.Set<AlarmEntity>()
                           .AsNoTracking()
                           .Where(e => uniqueIds.Contains(e.UniqueId))
                           .Select(e => new { e.AlarmRecordType, e.UniqueId, e.AlarmType, e.AlarmGroupId, GroupName = e.AlarmGroup.Name })
                           .ForEachAsync(e =>
                           {
                               var variableName = alarmVariableNameMap.GetValueOrDefault(e.UniqueId);
                               // The name combines the group name, the bound variable name (null
                               // when the alarm has no binding) and the alarm type name.
                               var alarmName = PropertyObjectExtensions.CombineNames(e.GroupName, variableName, e.AlarmType.ToString());

                               changes.Changes.Add(ChangeType.Removed,
                                                   new ChangeInfo(ObjectType, e.AlarmRecordType.ToString(),
                                                                  e.UniqueId, alarmName, e.AlarmGroupId)
                                                  );
                           }, cancellationToken)
                           .ConfigureAwait(false);

            // Deletion runs only after every Removed record has been collected, because afterward
            // the rows can no longer be read.
            await dbContext.DeleteByIdsAsync<AlarmEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);

            return changes;
        }

        private async IAsyncEnumerable<AlarmObject> FillVariableInfoAsync(IAsyncEnumerable<AlarmObject> alarms, int expectedCount, 
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The whole input sequence is buffered, so no alarm is yielded until the source has
            // been read and the helper has finished.
            var alarmMap = new Dictionary<Guid, AlarmObject>();
            var idsNeedLoadSource = new HashSet<Guid>();
            // Math.Max keeps the initial capacity at least 1 when the expected count is 0.
            var orderedAlarms = new List<AlarmObject>(Math.Max(expectedCount, 1));

            await foreach (var alarm in alarms.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                orderedAlarms.Add(alarm);

                var arlamCount = alarmMap.Count;
                alarmMap[alarm.UniqueId] = alarm;

                // An unchanged count means this UniqueId was already seen. The later instance
                // replaces the map entry but both stay in the output list, and its binding source
                // is not collected again.
                if (alarmMap.Count == arlamCount)
                            continue;

                var variable = alarm.VariableName;
                // Only Variable-type bindings are considered, and only the first binding source's
                // ObjectId is collected.
                if (variable is not { BindingType:BindingType.Variable })
                    continue;

                var id = variable.BindingSources?.FirstOrDefault()?.ObjectId;
                if (!id.HasValue)
                    continue;

                idsNeedLoadSource.Add(id.Value);
            }

            await AlarmRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, alarmMap, idsNeedLoadSource, cancellationToken)
                                 .ConfigureAwait(false);
            // The yielded items are the same instances held in alarmMap, so whatever the helper
            // sets on them appears in the output.
            foreach (var item in orderedAlarms)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Change info for deletes is built in DeleteByIdsOverrideAsync, so this query hook is
        /// never needed.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<AlarmEntity> deleteQuery)
            => throw Exceptions.NotSupported("DeleteByIdsOverrideAsync is overriden.");

        /// <summary>
        /// Each row counts its message length times 1.2 plus 42 when AlarmRecordType is 2 and
        /// IsOnTrigger is anything but 1 (including NULL), and 39 otherwise; a null message counts
        /// as 0. For example, an 8-character message on a type-2 row with IsOnTrigger 0 gives 8 ×
        /// 1.2 + 42 = 51.6, and a null-message trigger row adds 39, for a total of 90.6. SQLite's
        /// total() returns 0.0 for an empty view, so the cast to double still works.
        /// </summary>
        internal async Task<double> CalculateAlarmSizeAsync(CancellationToken cancellationToken = default)
        {
            var context = CreateViewDbContext();
            await using (context.ConfigureAwait(false))
            {
                //estimate otherinfo of an alarm columns' total size is 42 or 39, depends on if a pair of on/off or on trigger alarm
                //reserve 20% of the total size for space management
                const string sizeSql = """
                        select total(msg_size * 1.2 + type_size) as size
                        from
                          (select
                            case when IsOnTrigger is not 1 and AlarmRecordType =2 then 42 else 39 end as type_size,
                            case when Message is null then 0 else length(Message) end msg_size
                          from AlarmView)
                        """;
                double size = (double)(await context.ExecuteScalarAsync(sizeSql).ConfigureAwait(false));

                return size;
            }
        }

        /// <summary>
        /// Carries the batch's group id to name map alongside the base id generator and MaxOrder,
        /// for use by PrepareModelsAndChangesForAddAsync.
        /// </summary>
        class AlarmExistingInfo : ExistingEntityInfo
        {
            public IDictionary<Guid, string> GroupNames { get; }

            public AlarmExistingInfo(IDictionary<Guid, string> groupNames)
            {
                GroupNames = groupNames;
            }
        }
    }
}
