/*
 * Stores alarm groups and their alarms through Entity Framework Core, adding group-specific
 * loading, adding, updating, patching and size estimation to a generic repository base. Read
 * overrides defer to the base and, when children are requested, buffer the groups, load all their
 * alarms in one query, attach bindings and variable info, then stream the groups back. Adding
 * works in two steps: existing groups and alarms are scanned first to seed name and id generators
 * and maximum orders, then each incoming group and its alarms get ids, names and orders before
 * conversion. Renaming a group also reports each of its alarms as changed, because an alarm's full
 * name includes its group name.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmGroupRepository : RepositoryBase<AlarmGroup, AlarmGroupEntity>
    {
        /// <summary>
        /// Used for entity-to-model conversion only; entity creation and updates go through static
        /// AlarmObjectFactory methods.
        /// </summary>
        private readonly AlarmObjectFactory _modelFactory;

        public AlarmGroupRepository([NotNull] string dbPath, [NotNull] StoreInfo storeInfo,
           IServiceDependencies serviceDependencies)
            : base(dbPath, storeInfo, serviceDependencies)
        {
            // The property object factory is resolved for this repository's store, so converted
            // models belong to the same store.
            var factory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
            _modelFactory = new AlarmObjectFactory(factory);
        }

        public override string NamePrefix => "AlarmGroup";

        public override ObjectType ObjectType => ObjectType.AlarmGroup;

        /// <summary>
        /// Builds metadata in the database query, keyed by UniqueId; requested ids with no matching
        /// row are simply absent from the dictionary.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            return dbContext.Set<AlarmGroupEntity>()
                .AsNoTracking()
                .Where(v => objectIds.Contains(v.UniqueId))
                .Select(x => new ObjectMetadata(ObjectType, null, x.UniqueId, x.Name))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }

        /// <summary>
        /// The id count is only a capacity hint; null ids pass -1, which FillAlarmsAsync raises to
        /// a capacity of 1.
        /// </summary>
        protected override IAsyncEnumerable<AlarmGroup> GetByIdsOverrideAsync(ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var alarmGroups = base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken);
            if (options.IncludeChildren)
            {
                return FillAlarmsAsync(alarmGroups, dbContext, ids?.Count ?? -1, cancellationToken);
            }

            return alarmGroups;
        }

        /// <summary>
        /// Same as the id lookup, with the number of requested names as the capacity hint;
        /// fullNames is dereferenced here without a null check.
        /// </summary>
        protected override IAsyncEnumerable<AlarmGroup> GetByNamesOverrideAsync(ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var alarmGroups = base.GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken);
            if (options.IncludeChildren)
            {
                return FillAlarmsAsync(alarmGroups, dbContext, fullNames.Count, cancellationToken);
            }

            return alarmGroups;
        }

        /// <summary>
        /// A filter gives no way to know the result size in advance, so -1 is passed and the list
        /// starts at capacity 1.
        /// </summary>
        protected override IAsyncEnumerable<AlarmGroup> GetByFilterOverrideAsync(System.Linq.Expressions.Expression<Func<AlarmGroup, bool>> predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var alarmGroups = base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken);
            if (options.IncludeChildren)
            {
                return FillAlarmsAsync(alarmGroups, dbContext, -1, cancellationToken);
            }

            return alarmGroups;
        }

        #region Alarm GroupLoad


        /// <summary>
        /// Must buffer the whole sequence before yielding, because alarms for every group are
        /// fetched in one query keyed by group id.
        /// </summary>
        private async IAsyncEnumerable<AlarmGroup> FillAlarmsAsync(IAsyncEnumerable<AlarmGroup> alarmGroups, DbContext dbContext, int expectedCount, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Example: expectedCount 5 gives capacity 5; -1 or 0 gives 1, since a negative
            // capacity would throw.
            var alarmGroupsList = new List<AlarmGroup>(Math.Max(1, expectedCount));
            var alarmGroupsDictionary = new Dictionary<Guid, AlarmGroup>();
            await alarmGroups.ForEachAsync(g =>
            {
                // The count check detects a new key: a repeated UniqueId replaces the dictionary
                // entry but is not added to the list again, so each id is yielded once.
                int count = alarmGroupsDictionary.Count;
                alarmGroupsDictionary[g.UniqueId] = g;
                if (count != alarmGroupsDictionary.Count) alarmGroupsList.Add(g);
            }, false, cancellationToken).ConfigureAwait(false);
            // Alarms are attached to the instances held in the dictionary, and this finishes
            // before any group is yielded, so callers never see a group without its alarms.
            await FillAlarmsAsync(alarmGroupsDictionary, dbContext, cancellationToken).ConfigureAwait(false);

            // Groups come out in the order they were first received from the base query.
            foreach (var dr in alarmGroupsList) yield return dr;
        }

        /// <summary>
        /// Sorting the whole result by Order keeps each group's Alarms list in Order, since alarms
        /// are appended as they arrive.
        /// </summary>
        private async Task FillAlarmsAsync(IDictionary<Guid, AlarmGroup> alarmGroups, DbContext dbContext, CancellationToken cancellationToken)
        {
            var results = dbContext.Set<AlarmEntity>()
                .AsNoTracking()
                .Where(e => alarmGroups.Keys.Contains(e.AlarmGroupId))
                .OrderBy(e => e.Order);
            var provider = GetBindingQueryProvider();
            var alarmIdMapping = new Dictionary<Guid, AlarmObject>();
            var variableIds = new HashSet<Guid>();
            await foreach (var alarmEntity in results.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The query only returns alarms whose AlarmGroupId is a key of the dictionary, so
                // this lookup finds a group for every row.
                var model = alarmGroups[alarmEntity.AlarmGroupId];
                // The group name is copied onto the entity before conversion so the resulting
                // alarm model carries it.
                alarmEntity.AlarmGroupName = model.Name;

                var o = _modelFactory.ConvertToModel(alarmEntity);
                // Bindings are looked up with the alarm as the target; alarms without bindings
                // skip both the binding values and variable info.
                var bindings = provider.GetByTargetId(o.UniqueId);
                if (bindings.Count > 0)
                {
                    ServiceHelper.FillBindingValues(o, bindings);
                    // Any alarm with at least one binding is registered for the variable info
                    // pass, whether or not it contributes a variable id.
                    alarmIdMapping[o.UniqueId] = o;
                    // Only a variable binding on VariableName contributes a variable id, and only
                    // from its first binding source.
                    if (o.VariableName is { BindingType: BindingType.Variable } value)
                    {
                        if (value.BindingSources.FirstOrDefault()?.ObjectId is { } objectId)
                        {
                            variableIds.Add(objectId);
                            alarmIdMapping[o.UniqueId] = o;
                        }
                    }
                }

                // Every alarm is added to its group, bound or not.
                model.Alarms.Add(o);
            }

            // Runs once after all alarms are converted, filling variable details from the
            // collected alarms and variable ids in a single call.
            await AlarmRepoHelper.FillVariableInfoAsync(ServiceDependencies, StoreInfo, alarmIdMapping, variableIds, cancellationToken).ConfigureAwait(false);
        }

        #endregion Alarm Load

        /// <summary>
        /// The null check sits outside the async iterator so it throws when this method is called,
        /// not later when enumeration starts.
        /// </summary>
        internal IAsyncEnumerable<ChildrenCountInfo> GetAlarmCountByGroupAsync(ICollection<Guid> groupIds)
        {
            if (groupIds is null)
            {
                throw new ArgumentNullException(nameof(groupIds));
            }

            return GetAlarmCountByGroupCoreAsync(groupIds);
        }

        private async IAsyncEnumerable<ChildrenCountInfo> GetAlarmCountByGroupCoreAsync(ICollection<Guid> groupIds)
        {
            // The context is created when enumeration begins and disposed when the enumeration
            // finishes or is disposed.
            var dbContext = CreateDbContext();
            await using var configuredDbContext = dbContext.ConfigureAwait(false);
            // The alarm count is computed in the database; groups with no alarms yield 0, and
            // unknown ids yield nothing.
            var results = dbContext.Set<AlarmGroupEntity>().AsQueryable()
                .Where(e => groupIds.Contains(e.UniqueId))
                .Select(e => new ChildrenCountInfo(e.UniqueId, e.Name, e.Alarms.Count));
            await foreach (var result in results.AsAsyncEnumerable().ConfigureAwait(false))
            {
                yield return result;
            }
        }

        /// <summary>
        /// Estimates storage for all groups: per group, the summed lengths of the name and label
        /// columns, times 1.2, plus 215. Example: a group whose columns total 100 characters adds
        /// 100 * 1.2 + 215 = 335. SQLite's total() treats NULL columns as 0.
        /// </summary>
        internal async Task<double> CalculateAlarmGroupSizeAsync(CancellationToken cancellationToken = default)
        {
            var dbContext = CreateViewDbContext();
            await using var configuredDbContext = dbContext.ConfigureAwait(false);
            double result = await dbContext.ExecuteScalarOrDefaultAsync<double>(@"select sum(size) from  (select total(size) * 1.2 + 215 as size
		                        from(
                                select  UniqueId, total(length(Name))+total(length(ActiveLabel))+total(length(ACKLabel))+total(length(UNACKLabel))+total(length(RTNLabel))+total(length(HiHiLabel))+total(length(HiLabel))+total(length(LoLabel))+total(length(LoLoLabel)) as size  from AlarmGroup GROUP by UniqueId)	
                                group by UniqueId)").ConfigureAwait(false);

            return result;
        }

        #region Low Leave Method

        /// <summary>
        /// Static conversion; only model-to-entity conversion goes through the store's factory.
        /// </summary>
        protected override AlarmGroupEntity ConvertToEntity(AlarmGroup model)
        {
            return AlarmObjectFactory.ConvertToEntity(model);
        }

        protected override AlarmGroup ConvertToModel(AlarmGroupEntity entity)
        {
            return _modelFactory.ConvertToModel(entity);
        }

        /// <summary>
        /// Each call builds a new context for the database file; callers own it and dispose it.
        /// </summary>
        protected override DbContextBase CreateDbContext()
        {
            return new AlarmDbContext(DbFullPath)
            {
                StoreInfo = StoreInfo,
            };
        }

        /// <summary>
        /// Alarms are cached under their own object type alongside their groups, so alarms loaded
        /// with a group are also cached.
        /// </summary>
        protected override void PushToCache(ICollection<AlarmGroup> objects)
        {
            base.PushToCache(objects);
            PushToCache(objects.SelectMany(c => c.Alarms), ObjectType.Alarm);
        }
        #endregion

        #region Base Overrides

        /// <summary>
        /// Scans every stored group and alarm, not just those being added, so newly assigned names,
        /// ids and orders do not collide with existing ones.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<AlarmGroup> groups, CancellationToken cancellationToken)
        {
            // The subclass carries the alarm id generator and alarm maximum order;
            // PrepareModelsAndChangesForAddAsync casts back to it.
            var result = new AlarmGroupExistingEntityInfo();
            await foreach (var x in dbContext.Set<AlarmGroupEntity>()
                               .AsNoTracking()
                               .Select(x => new
                               {
                                   x.Id,
                                   x.Name,
                                   x.Order,
                               })
                               .AsAsyncEnumerable()
                               .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                result.NameGenerator.AddUsedName(x.Name);
                result.IdGenerator.AddUsedNumber(x.Id);
                result.MaxOrder = Math.Max(result.MaxOrder, x.Order);
            }

            await foreach (var y in dbContext.Set<AlarmEntity>()
                               .AsNoTracking()
                               .Select(e => new
                               {
                                   e.Id,
                                   e.Order,
                               })
                               .AsAsyncEnumerable()
                               .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Alarm ids feed a generator separate from group ids, so groups and alarms are
                // numbered independently.
                result.AlarmIdGenerator.AddUsedNumber(y.Id);
                result.AlarmMaxOrder = Math.Max(result.AlarmMaxOrder, y.Order);
            }

            return result;
        }

        protected override Task<AlarmGroupEntity> PrepareModelsAndChangesForAddAsync(AlarmGroup group, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<AlarmGroup> results, CancellationToken cancellationToken)
        {
            // An empty UniqueId, or the Override option, gives the group a fresh UniqueId even if
            // one was supplied.
            if (group.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Override)
            {
                group.UniqueId = Guid.NewGuid();
            }

            // The name and id are resolved against all names and ids registered so far, including
            // earlier groups in the same batch.
            group.Name = existingEntityInfo.NameGenerator.GetNextName(group.Name, GetNamePrefix(group), operationOptions.AddOperationOption);
            group.Id = existingEntityInfo.IdGenerator.GetNextId(group.Id, operationOptions.AddOperationOption);
            results.Changes.Add(ChangeType.Add, CreateChangeInfo(group));

            // This cast depends on GetExistingEntityInfoForAddAsync having created an
            // AlarmGroupExistingEntityInfo.
            var x = (AlarmGroupExistingEntityInfo)existingEntityInfo;

            foreach (var alarm in group.Alarms)
            {
                if (alarm.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Override)
                {
                    alarm.UniqueId = Guid.NewGuid();
                }
                // These must follow the group's UniqueId and name assignment above, so alarms link
                // to the group's final identity.
                alarm.AlarmGroupId = group.UniqueId;
                alarm.AlarmGroupName = group.Name;
                alarm.Id = x.AlarmIdGenerator.GetNextId(alarm.Id, operationOptions.AddOperationOption);
                // Example: with AlarmMaxOrder 7, two alarms with Order 0 get 8 and 9; the counter
                // is shared, so the next group's alarms continue from 10.
                if (alarm.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.Override)
                {
                    alarm.Order = ++x.AlarmMaxOrder;
                }

                PrepareBindingInfos(alarm, results, false);

                var info = ChangeInfo.FromPropertyObject(alarm);
                // VariableName is added explicitly to the properties listed in the alarm's add
                // change.
                info.PropertyFullNames.Add(nameof(alarm.VariableName));
                results.Changes.Add(ChangeType.Add, info);
            }

            // Conversion happens last so the entity carries every id, name and order assigned
            // above.
            return Task.FromResult(ConvertToEntity(group));
        }


        protected override InsertOperation<AlarmGroupEntity> InsertBulkOverride(DbContext dbContext, IList<AlarmGroupEntity> entities)
        {
            // Including Alarms makes the bulk insert write each group's child alarm entities along
            // with the groups.
            return base.InsertBulkOverride(dbContext, entities).Include(e => e.Alarms);
        }

        /// <summary>
        /// Only the group itself is reported as updated; its entity fields are then overwritten
        /// from the model.
        /// </summary>
        protected override Task<AlarmGroupEntity> PrepareModelsAndChangesForUpdateAsync(AlarmGroup model, AlarmGroupEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<AlarmGroupEntity> existingEntityInfo, ChangeResult<AlarmGroup> patchResult, CancellationToken cancellationToken)
        {
            patchResult.Changes.Add(ChangeType.Update, CreateChangeInfo(model));
            entity = AlarmObjectFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override Task<AlarmGroupEntity> PrepareModelsAndPatchResultsAsync(AlarmGroupEntity entity, AlarmGroup model, PatchEntityInfo<AlarmGroupEntity, AlarmGroup> existingEntityInfo, IPatch<AlarmGroup> patch, ChangeResult<AlarmGroup> patchResults)
        {
            // Patches are applied to the model and recorded first, then copied onto the entity, so
            // the entity reflects the patched state.
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);
            entity = AlarmObjectFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<AlarmGroup>> patches, ChangeResult<AlarmGroup> patchResult)
        {
            // A patch counts as a rename only if one of its operations targets exactly the Name
            // path.
            var renamedAlarmGroupIds = patches.Where(p => p.Operations.Any(o => o.Path == nameof(AlarmGroup.Name)))
                .Select(patch => patch.ObjectId)
                .ToHashedSet();
            if (renamedAlarmGroupIds.Any())
            {
                await using var viewDbContext = new AlarmViewDbContext(DbFullPath) { StoreInfo = StoreInfo, };
                // Every alarm in a renamed group is reported as changed, with its full name built
                // as group name, a dot, then alarm name.
                var results = viewDbContext.Set<AlarmEntity>()
                    .AsNoTracking()
                    .Where(alarmEntity => renamedAlarmGroupIds.Contains(alarmEntity.AlarmGroupId))
                    .Select(alarmEntity =>
                        new ChangeInfo(ObjectType.Alarm,
                            alarmEntity.AlarmRecordType.ToString(),
                            alarmEntity.UniqueId,
                            alarmEntity.AlarmGroupName + "." + alarmEntity.Name,
                            alarmEntity.AlarmGroupId)
                    );
                await patchResult.AdditionalChanges.AddRangeAsync(ChangeType.Change, results.AsAsyncEnumerable()).ConfigureAwait(false);
            }
        }

        protected override ChangeInfo CreateChangeInfo(AlarmGroup model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<AlarmGroupEntity> deleteQuery)
        {
            // Change info for deleted groups is built inside the delete query, carrying each
            // group's id and name.
            return deleteQuery.Select(e =>
                new ChangeInfo(ObjectType, null, e.UniqueId, e.Name));
        }

        /// <summary>
        /// Extends the shared existing-entity info with alarm numbering state, used for the whole
        /// add batch.
        /// </summary>
        private sealed class AlarmGroupExistingEntityInfo : ExistingEntityInfo
        {
            public long AlarmMaxOrder { get; set; }
            public UniqueLongGenerator AlarmIdGenerator { get; } = new(1);
        }

        #endregion
    }
}
