/*
 * Persists user groups together with the users they contain, converting between models and
 * entities through UserModelFactory and inheriting the add, update, patch, delete and read
 * pipeline from RepositoryBase. An add first reads every stored group and user name and order into
 * a shared UserGroupExistingEntityInfo. Each group in the batch is then prepared against that
 * shared state, so its users receive unique names, increasing orders and the group's id. Adding,
 * deleting, or patching a group's Level also reports the current target's Transfer.SecurityLevel
 * as modified. Renaming a group reports every stored user in it as renamed.
 */
using Bellero.Shared.Extensions;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.TargetManagement;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// Repository for UserGroup objects whose children are User objects stored as UserEntity rows;
    /// IsBindingTarget is false for this type.
    /// </summary>
    internal class UserGroupRepository : RepositoryBase<UserGroup, UserGroupEntity>
    {
        public UserGroupRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
           : base(dbPath, storeInfo, serviceDependencies)
        {
        }

        public override ObjectType ObjectType => ObjectType.UserGroup;

        public override string NamePrefix => "UserGroup";

        protected override bool IsBindingTarget => false;

        /// <summary>
        /// Extends the base bulk insert with the Users navigation of each group entity, so user
        /// entities attached in PrepareModelsAndChangesForAddAsync are part of the same insert
        /// operation.
        /// </summary>
        protected override InsertOperation<UserGroupEntity> InsertBulkOverride(DbContext dbContext,
            IList<UserGroupEntity> entities)
        {
            return base.InsertBulkOverride(dbContext, entities).Include(g => g.Users, null);
        }

        protected override UserGroupEntity ConvertToEntity(UserGroup model)
        {
            return UserModelFactory.ConvertToEntity(model);
        }

        protected override UserGroup ConvertToModel(UserGroupEntity entity)
        {
            return UserModelFactory.ConvertToModel(entity);
        }

        /// <summary>
        /// Per-add state that adds user naming and ordering to the base group state, so a whole
        /// batch shares one counter and one set of used names.
        /// </summary>
        private sealed class UserGroupExistingEntityInfo : ExistingEntityInfo
        {
            /// <summary>
            /// Highest user Order seen so far; it starts from the stored maximum and is bumped for
            /// each user that gets a new order.
            /// </summary>
            public long UserMaxOrder { get; set; }

            public UniqueNameGenerator UserNameGenerator { get; } = new UniqueNameGenerator();
        }

        protected override DbContextBase CreateDbContext()
        {
            return new UserManagementDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        /// <summary>
        /// Users are cached as well, under ObjectType.User, so groups loaded with children also
        /// populate the user cache.
        /// </summary>
        protected override void PushToCache(ICollection<UserGroup> objects)
        {
            base.PushToCache(objects);
            PushToCache(objects.SelectMany(u => u.Users), ObjectType.User);
        }

        /// <summary>
        /// Streams the names and orders of all groups, then of all users, without tracking.
        /// Example: stored user orders 3 and 7 leave UserMaxOrder at 7, so the next numbered user
        /// gets 8.
        /// </summary>
        protected override async Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext,
            IList<UserGroup> groups, CancellationToken cancellationToken)
        {
            var existingEntityInfo = new UserGroupExistingEntityInfo();

            var existingGroupsNames =
                dbContext
                    .Set<UserGroupEntity>()
                    .AsNoTracking()
                    .Select(e => new {e.Name, e.Order})
                    .AsAsyncEnumerable();

            await foreach (var existingUserGroup in existingGroupsNames.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingEntityInfo.NameGenerator.AddUsedName(existingUserGroup.Name);
                existingEntityInfo.MaxOrder = Math.Max(existingEntityInfo.MaxOrder, existingUserGroup.Order);
            }

            var usersNames =
                dbContext
                    .Set<UserEntity>()
                    .AsNoTracking()
                    .Select(e => new {e.Name, e.Order})
                    .AsAsyncEnumerable();

            await foreach (var existingUser in usersNames.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                existingEntityInfo.UserNameGenerator.AddUsedName(existingUser.Name);
                existingEntityInfo.UserMaxOrder = Math.Max(existingEntityInfo.UserMaxOrder, existingUser.Order);
            }

            return existingEntityInfo;
        }

        /// <summary>
        /// Expects existingEntityInfo to be the UserGroupExistingEntityInfo built by
        /// GetExistingEntityInfoForAddAsync; the cast below throws for any other
        /// ExistingEntityInfo.
        /// </summary>
        protected override async Task<UserGroupEntity> PrepareModelsAndChangesForAddAsync(UserGroup group,
            AddOperationOptions operationOptions,
            ExistingEntityInfo existingEntityInfo,
            ChangeResult<UserGroup> results,
            CancellationToken cancellationToken)
        {
            // With Overwrite, a group always gets a fresh id, even if it already carries one.
            if (group.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Overwrite)
            {
                group.UniqueId = Guid.NewGuid();
            }

            // The name is made unique against stored group names and names handed out earlier in
            // the same batch.
            group.Name = existingEntityInfo.NameGenerator.GetNextName(group.Name, GetNamePrefix(group),
                operationOptions.AddOperationOption);

            results.Changes.Add(ChangeType.Added, CreateChangeInfo(group));

            // security clearance validation change
            var targetChangeInfo = await GetTargetChangeInfoToValidate().ConfigureAwait(false);
            if (targetChangeInfo != null)
            {
                results.Changes.Add(ChangeType.Modified, targetChangeInfo);
            }

            // The group entity is created before the loop; user entities are appended to its Users
            // collection by hand rather than by this conversion.
            var groupEntity = ConvertToEntity(group);
            var userGroupexistingEntityInfo = (UserGroupExistingEntityInfo) existingEntityInfo;

            foreach (var user in group.Users)
            {
                if (user.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.Overwrite)
                {
                    user.UniqueId = Guid.NewGuid();
                }

                // Set after the group id may have been regenerated, so each user points to the id
                // that is actually stored.
                user.GroupId = group.UniqueId;

                // Example: with UserMaxOrder 5, two users with Order 0 receive 6 and 7; under
                // Overwrite every user is renumbered, even if it already has an order.
                if (user.Order == 0 || operationOptions.AddOperationOption == AddOperationOption.Overwrite)
                {
                    user.Order = ++userGroupexistingEntityInfo.UserMaxOrder;
                }

                // User names are made unique against stored user names and those handed out earlier
                // in this same add.
                user.Name = userGroupexistingEntityInfo.UserNameGenerator.GetNextName(user.Name,
                    ObjectType.User.ToString(), operationOptions.AddOperationOption);

                var userEntity = UserModelFactory.ConvertToEntity(user);
                groupEntity.Users.Add(userEntity);

                // Each user is reported as its own Added change next to the group's change.
                results.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(user));
            }

            return groupEntity;
        }

        /// <summary>
        /// Records the whole model as Modified and copies its values onto the loaded entity; no
        /// awaits are needed, so a completed task is returned.
        /// </summary>
        protected override Task<UserGroupEntity> PrepareModelsAndChangesForUpdateAsync(UserGroup model,
            UserGroupEntity entity,
            AddOperationOptions operationOptions, UpdateEntityInfo<UserGroupEntity> existingEntityInfo,
            ChangeResult<UserGroup> patchResult, CancellationToken cancellationToken)
        {
            patchResult.Changes.Add(ChangeType.Modified, CreateChangeInfo(model));

            entity = UserModelFactory.UpdateEntity(entity, model);

            return Task.FromResult(entity);
        }

        protected override async Task<UserGroupEntity> PrepareModelsAndPatchResultsAsync(UserGroupEntity entity,
            UserGroup model, PatchEntityInfo<UserGroupEntity, UserGroup> existingEntityInfo, IPatch<UserGroup> patch,
            ChangeResult<UserGroup> patchResults)
        {
            // Patches are applied to the model first; the entity is then refreshed from the
            // patched model below.
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);

            // Only a patch that touches Level reports the target's security level for
            // revalidation; other paths do not.
            if (patch.Operations.Any(p => p.Path == nameof(UserGroup.Level)))
            {
                // security clearance validation change
                var targetChangeInfo = await GetTargetChangeInfoToValidate().ConfigureAwait(false);
                if (targetChangeInfo != null)
                {
                    patchResults.Changes.Add(ChangeType.Modified, targetChangeInfo);
                }
            }

            entity = UserModelFactory.UpdateEntity(entity, model);

            return entity;
        }

        /// <summary>
        /// For each group whose patch changes Name, every stored user with that GroupId is added as
        /// a Renamed additional change carrying the user's id, name and group id.
        /// </summary>
        protected override async Task AddAdditionalChangesAsync(ICollection<IPatch<UserGroup>> patches,
            ChangeResult<UserGroup> patchResult)
        {
            var renamedUserGroupIds = patches
                .Where(p => p.Operations.Any(o => o.Path == nameof(UserGroup.Name)))
                .Select(patch => patch.ObjectId).ToList();

            if (renamedUserGroupIds.Any())
            {
                // No context is passed to this method, so it opens its own context, which is
                // disposed by the await using block.
                var dbContext = new UserManagementDbContext(DbFullPath) {StoreInfo = StoreInfo};
                await using (dbContext.ConfigureAwait(false))
                {
                    var renameChangeQuery = dbContext
                        .Set<UserEntity>()
                        .AsNoTracking()
                        .Where(userEntity => renamedUserGroupIds.Contains(userEntity.GroupId))
                        .Select(userEntity => new ChangeInfo(ObjectType.User, null, userEntity.UniqueId, userEntity.Name,
                            userEntity.GroupId));

                    await patchResult
                        .AdditionalChanges
                        .AddRangeAsync(ChangeType.Renamed, renameChangeQuery.AsAsyncEnumerable())
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Loads the current target through the service factory and marks its
        /// Transfer.SecurityLevel property as changed, so consumers of the change result re-check
        /// it.
        /// </summary>
        private async Task<ChangeInfo> GetTargetChangeInfoToValidate()
        {
            var targetChangeInfo =
                ChangeInfo.FromPropertyObject(await
                        ServiceDependencies
                            .ServiceFactory
                            .GetService<ITargetService>()
                            .GetCurrentTargetAsync()
                            .ConfigureAwait(false))
                    ;

            targetChangeInfo.PropertyFullNames.Add(
                $"{nameof(TargetMetadata.Transfer)}.{nameof(TransferOption.SecurityLevel)}");
            return targetChangeInfo;
        }

        protected override ChangeInfo CreateChangeInfo(UserGroup model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        /// <summary>
        /// Change info for the doomed groups is read before the delete runs, because the rows can
        /// no longer be queried afterwards.
        /// </summary>
        protected override async Task<ChangeResult<UserGroup>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds,
            DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            var changeResult =
                dbContext.Set<UserGroupEntity>()
                    .AsNoTracking()
                    .Where(e => uniqueIds.Contains(e.UniqueId))
                    .Select(e => new ChangeInfo(ObjectType, e.UniqueId, e.Name));

            var patchResult = CreatePatchResult();

            await patchResult.Changes.AddRangeAsync(ChangeType.Deleted,
                    changeResult.AsAsyncEnumerable())
                .ConfigureAwait(false);

            var targetChangeInfo = await GetTargetChangeInfoToValidate().ConfigureAwait(false);

            if (targetChangeInfo != null)
            {
                patchResult.Changes.Add(ChangeType.Modified, targetChangeInfo);
            }

            // The delete runs only after all Deleted and Modified changes have been gathered.
            await dbContext.DeleteByIdsAsync<UserGroupEntity>(uniqueIds, cancellationToken).ConfigureAwait(false);

            return patchResult;
        }

        /// <summary>
        /// Projects the rows that will be deleted into change infos with only type, id and name.
        /// </summary>
        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(
            IQueryable<UserGroupEntity> deleteQuery)
        {
            return deleteQuery.Select(e =>
                new ChangeInfo(ObjectType, e.UniqueId, e.Name));
        }

        /// <summary>
        /// Users are loaded only when IncludeChildren is set; results are always sorted by Order
        /// before conversion.
        /// </summary>
        protected override IAsyncEnumerable<UserGroup> GetByIdsOverrideAsync(ICollection<Guid> ids,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var groupModels = BuildSelectQuery(dbContext, ids).AsNoTracking();

            if (options.IncludeChildren)
            {
                groupModels = groupModels.Include(e => e.Users);
            }

            return groupModels
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable()
                .Select(ConvertToModelWithBindings, cancellationToken);
        }

        protected override IAsyncEnumerable<UserGroup> GetByNamesOverrideAsync(ICollection<string> fullNames,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            // Matches a group's Name against the given full names, ordinal as the database
            // compares, with no prefix handling.
            var groupModels = dbContext.Set<UserGroupEntity>().AsNoTracking()
                .Where(e => fullNames.Contains(e.Name));

            if (options.IncludeChildren)
            {
                groupModels = groupModels.Include(e => e.Users);
            }

            return groupModels
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable()
                .Select(ConvertToModelWithBindings, cancellationToken);
        }

        protected override IAsyncEnumerable<UserGroup> GetByFilterOverrideAsync(Expression<Func<UserGroup, bool>> predicate,
            DbContext dbContext, GetOptions options, CancellationToken cancellationToken)
        {
            var groupModels = BuildSelectQuery(dbContext, predicate).AsNoTracking();

            if (options.IncludeChildren)
            {
                groupModels = groupModels.Include(e => e.Users);
            }

            return groupModels
                .OrderBy(e => e.Order)
                .AsAsyncEnumerable()
                .Select(ConvertToModelWithBindings, cancellationToken);
        }

        /// <summary>
        /// Returns lightweight metadata keyed by UniqueId for the requested groups; ids with no
        /// matching row are simply absent.
        /// </summary>
        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
            ICollection<Guid> objectIds, DbContext dbContext,
            CancellationToken cancellationToken)
        {
            return dbContext.Set<UserGroupEntity>()
                .AsNoTracking()
                .Where(e => objectIds.Contains(e.UniqueId))
                .Select(e => new ObjectMetadata(ObjectType, null, e.UniqueId, e.Name))
                .ToDictionaryAsync(m => m.UniqueId, cancellationToken);
        }

        /// <summary>
        /// Uses a separate view context. Example: a group with Level 2 and users plus an empty
        /// group with Level 5 gives true for 2 and false for 3.
        /// </summary>
        public async Task<bool> IsValidSecurityLevel(int securityLevel,CancellationToken cancellationToken)
        {
            var viewDbContext =  CreateViewDbContext();
            await using (viewDbContext.ConfigureAwait(false))
            {
                // check that there is at least one group with this or higher security level and at least one user in it
                return await viewDbContext
                    .Set<UserGroupEntity>()
                    .AsNoTracking()
                    .Where(g => g.Level >= securityLevel && g.Users.Any())
                    .AnyAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
