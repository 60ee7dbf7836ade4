/*
 * Maps `User` models to `UserEntity` rows and supplies the per-type hooks that `RepositoryBase`
 * calls for add, update, patch and delete. Before a batch add, existing names and orders are
 * scanned so each new user gets a unique name. Update and patch stamp `LastUpdate` and then fold
 * the model into the tracked entity through `UserModelFactory`. Add, patch and delete also append
 * an Update change for the current target, marked with "Transfer.SecurityLevel". Plain update does
 * not append that change. Patch first checks the destination group's user count against the
 * configured per-group limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using static Bellero.Shared.Exceptions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.UserManagement
{
    internal class UserRepository : RepositoryBase<User, UserEntity>
    {
        public UserRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
        {
        }

        public override ObjectType ObjectType => ObjectType.User;

        public override string NamePrefix => "User";

        protected override bool IsBindingTarget => false;

        /// <summary>
        /// Paging and view reads both use `UserViewDbContext`, while writes in `CreateDbContext`
        /// use `UserManagementDbContext`. Each context gets this repository's `StoreInfo`.
        /// </summary>
        protected override DbContextBase CreatePagingDbContext()
        {
            return new UserViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override DbContextBase CreateViewDbContext()
        {
            return new UserViewDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        protected override UserEntity ConvertToEntity(User model)
        {
            return UserModelFactory.ConvertToEntity(model);
        }

        protected override User ConvertToModel(UserEntity entity)
        {
            return UserModelFactory.ConvertToModel(entity);
        }

        protected override DbContextBase CreateDbContext()
        {
            return new UserManagementDbContext(DbFullPath) { StoreInfo = StoreInfo };
        }

        /// <summary>
        /// Gets the used names and order values for adding operation.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        protected async override Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<User> models, CancellationToken cancellationToken)
        {
            var entityInfo = new ExistingEntityInfo();
            // Projects only `Name` and `Order`, without tracking, so full user entities are not
            // materialized just to collect used names.
            var namesAndOrders = dbContext.Set<UserEntity>().AsNoTracking().Select(e => new
            {
                e.Name,
                e.Order
            });
            await foreach (var item in namesAndOrders.AsAsyncEnumerable().WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                entityInfo.NameGenerator.AddUsedName(item.Name);
                // Keeps a running maximum: orders 3, 7, 5 leave `MaxOrder` at 7. On an empty table
                // it keeps the value `ExistingEntityInfo` starts with.
                entityInfo.MaxOrder = Math.Max(entityInfo.MaxOrder, item.Order);
            }
            return entityInfo;
        }

        /// <summary>
        /// Prepares the model entity and associated change information to add a new object.
        /// </summary>
        /// <param name="model">The model to add.</param>
        /// <param name="operationOptions">The operation options.</param>
        /// <param name="existingEntityInfo">The information from existing objects.</param>
        /// <param name="results">The result for add operation.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The database entity that represents the the new object. The added object is not in tracking in database context.</returns>
        protected override async Task<UserEntity> PrepareModelsAndChangesForAddAsync(User model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<User> results, CancellationToken cancellationToken)
        {
            // A copy-paste always gets a fresh id, so the pasted user never shares the source's
            // `UniqueId`. Any add with an empty id also gets one.
            if (model.UniqueId == Guid.Empty || operationOptions.AddOperationOption == AddOperationOption.CopyPaste)
            {
                model.UniqueId = Guid.NewGuid();
            }
            // This runs after the id assignment, so a model rejected here may already carry a
            // newly generated `UniqueId`.
            if (model.GroupId == Guid.Empty)
            {
                throw ArgumentInvalid(nameof(model), "GroupId must be set for the user.");
            }
            // The generator was seeded with every stored name in
            // `GetExistingEntityInfoForAddAsync`. The name returned here depends on that set, the
            // prefix and the add option.
            model.Name = existingEntityInfo.NameGenerator.GetNextName(model.Name, GetNamePrefix(model), operationOptions.AddOperationOption);
            model.LastUpdate = DateTime.Now;
            // Conversion happens only after the name and timestamp are set, so both reach the
            // entity.
            var entity = ConvertToEntity(model);
            results.Changes.Add(ChangeType.Create, CreateChangeInfo(model));

            // Reports the current target as updated alongside the created user. Nothing is added
            // when the target service returns a null change.
            var targetChange = await GetTargetChangeInfoToValidateAsync().ConfigureAwait(false);
            if (targetChange != null)
            {
                results.Changes.Add(ChangeType.Update, targetChange);
            }
            return entity;
        }

        protected override Task<UserEntity> PrepareModelsAndChangesForUpdateAsync(User model, UserEntity entity, AddOperationOptions operationOptions, UpdateEntityInfo<UserEntity> existingEntityInfo, ChangeResult<User> patchResult, CancellationToken cancellationToken)
        {
            if (model.GroupId == Guid.Empty)
            {
                throw ArgumentInvalid(nameof(model), "GroupId must be set for the user.");
            }
            // The change info is built from the incoming model before `LastUpdate` is stamped.
            patchResult.Changes.Add(ChangeType.Update, CreateChangeInfo(model));
            model.LastUpdate = DateTime.Now;
            // The entity returned by `UpdateEntity` replaces the local reference, and that result
            // is what the base class receives.
            entity = UserModelFactory.UpdateEntity(entity, model);
            return Task.FromResult(entity);
        }

        protected override async Task<UserEntity> PrepareModelsAndPatchResultsAsync(UserEntity entity, User model, PatchEntityInfo<UserEntity, User> existingEntityInfo, IPatch<User> patch, ChangeResult<User> patchResults)
        {
            // Validation runs before any patch is applied, so a rejected group change leaves the
            // model unmodified.
            await ValidateUserGroupChangeAsync(patch).ConfigureAwait(false);
            // The factory passed here is used to build the change info once the patches are
            // applied.
            PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);
            model.LastUpdate = DateTime.Now;
            entity = UserModelFactory.UpdateEntity(entity, model);
            var targetChange = await GetTargetChangeInfoToValidateAsync().ConfigureAwait(false);
            if (targetChange != null)
            {
                patchResults.Changes.Add(ChangeType.Update, targetChange);
            }
            return entity;
        }

        private async Task ValidateUserGroupChangeAsync(IPatch<User> patch)
        {
            // Only the first operation whose path is `GroupId` is checked; a patch without one
            // skips the limit check.
            var operation = patch.Operations.FirstOrDefault(x => x.Path == nameof(User.GroupId));
            if (operation == null)
            {
                return;
            }
            // A value that cannot be read as a Guid fails the patch with `PatchException` rather
            // than reaching the count query.
            var groupId = PrimitiveValueConverter.TryConvertToGuid(operation.Value);
            if (groupId == null)
            {
                throw new PatchException(nameof(User), operation, "Invalid user group id");
            }
            // Counts users currently stored in the destination group. With a limit of 10, a group
            // already holding 10 users makes 10 >= 10 true and throws.
            var userCount = await GetCountAsync(x => x.GroupId == groupId.Value).ConfigureAwait(false);
            var limit = ServiceDependencies.Limits.UserPerGroup;
            if (userCount >= limit)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_USER", limit);
            }
        }

        protected override ChangeInfo CreateChangeInfo(User model)
        {
            return ChangeInfo.FromPropertyObject(model);
        }

        protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<UserEntity> deleteQuery)
        {
            // Builds the change info inside the query from the rows about to be deleted, carrying
            // id, name and group id, with null in the second argument.
            return deleteQuery.Select(entity => new ChangeInfo(ObjectType, null, entity.UniqueId, entity.Name, entity.GroupId));
        }

        protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
        {
            // Returns metadata keyed by `UniqueId`; requested ids with no matching row are simply
            // absent from the dictionary.
            return dbContext.Set<UserEntity>().AsNoTracking().Where(v => objectIds.Contains(v.UniqueId)).Select(x => new ObjectMetadata(ObjectType.User, null, x.UniqueId, x.Name, x.GroupId))
                .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
        }


        /// <summary>
        /// Deletes the objects identified by unique id override.
        /// </summary>
        /// <param name="uniqueIds">The collection of object unique ids.</param>
        /// <param name="dbContext">The database context.</param>
        /// <param name="deleteOptions">The options to define how the objects should be deleted.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        protected override async Task<ChangeResult<User>> DeleteByIdsOverrideAsync(ICollection<Guid> uniqueIds, DbContext dbContext, DeleteOperationOption deleteOptions, CancellationToken cancellationToken)
        {
            // The base class performs the delete first; the target change is appended to its
            // result afterwards.
            var results = await base.DeleteByIdsOverrideAsync(uniqueIds, dbContext, deleteOptions, cancellationToken).ConfigureAwait(false);
            var targetChange = await GetTargetChangeInfoToValidateAsync().ConfigureAwait(false);
            if (targetChange != null)
            {
                results.Changes.Add(ChangeType.Update, targetChange);
            }
            return results;
        }

        private async Task<ChangeInfo> GetTargetChangeInfoToValidateAsync()
        {
            // Resolves `ITargetService` on every call and reads the current target fresh each
            // time.
            var target = await ServiceDependencies.ServiceFactory.GetService<TargetManagement.ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);
            var change = ChangeInfo.FromPropertyObject(target);
            // Adds "Transfer.SecurityLevel" to the change's property list, so consumers see that
            // property as changed alongside the target's own properties.
            change.PropertyFullNames.Add("Transfer.SecurityLevel");
            return change;
        }
    }
}
