/*
 * Serves user-management data. UserSettings is read and patched through an in-memory object store,
 * while every other model type is passed to the virtualized base service. Each read override calls
 * IsStaticObject and either forwards to the base or goes through GetStaticObjectAsync, which loads
 * the single settings object and applies a filter, so id, name and filter queries yield at most
 * one item. Import and export build a new importer or exporter around this service on each call.
 * Before an add, the user count per group and the total group count are checked against the
 * configured limits, unless the options say to ignore them.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.UserManagement;

/// <summary>
/// Overrides the base read, patch and add-validation hooks, so that UserSettings takes a separate
/// path from the repository-backed models.
/// </summary>
internal sealed class UserManagementService : VirtualizedServiceBase, IUserManagementService
{
    /// <summary>
    /// Used only by GetCommonObjectStore, which builds a new store from it on every call.
    /// </summary>
    private readonly IInMemoryObjectStoreFactory _objectStoreFactory;

    public UserManagementService(IServiceDependencies serviceDependencies, IInMemoryObjectStoreFactory objectStoreFactory) :
        // Set serviceProvider to null so this service becomes virtual.
        base(null, new UserManagementRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
    {
        // A null factory fails at construction rather than at the first settings access.
        _objectStoreFactory = objectStoreFactory ?? throw ArgumentNull(nameof(objectStoreFactory));
    }

    public Task<ImportResult> ImportAsync(UserImportParams importParams, CancellationToken cancellationToken = default)
    {
        // The reader factory is resolved through ServiceFactory, while ExportAsync resolves its
        // dependencies through ServiceProvider.
        var importer = new UserImporter(
            this,
            ServiceDependencies.ServiceFactory.GetService<IDbReaderFactory>(),
            ServiceDependencies.ValidationContextFactory);
        return importer.ImportAsync(importParams, cancellationToken);
    }

    public Task<ExportResult> ExportAsync(UserExportParams userExportParams,
        ProgressReporter progressReporter, CancellationToken cancellationToken = default)
    {
        var exporter = new UserExporter(this, ServiceDependencies.ServiceProvider.GetService<ITargetService>(),
            ServiceDependencies.ServiceProvider.GetService<IDbWriterFactory>());
        return exporter.ExportAsync(userExportParams, progressReporter, cancellationToken);
    }

    protected override async Task<ChangeInfoCollection> ApplyPatchesOverrideAsync<TModel>(ICollection<IPatch<TModel>> patches,
        IValidationContext validationContext,
        CancellationToken cancellationToken)
    {
        if (!IsStaticObject<TModel>())
            // User and UserGroup are managed by UMS, not this virtualized service
            return await base.ApplyPatchesOverrideAsync(patches, validationContext, cancellationToken).ConfigureAwait(false);

        // The patches are applied to a newly created store instance, not to the base repositories.
        var patchResult = await GetCommonObjectStore().ApplyPatches(patches, cancellationToken).ConfigureAwait(false);

        // Finalization and notification run before the changes are returned, so the caller only
        // gets the result after listeners have been informed.
        await FinalizeChangesAndNotifyAsync(patchResult, ServiceOperationType.Patch, validationContext).ConfigureAwait(false);
        return patchResult.Changes;
    }

    public Task<UserSettings> GetUserSettingAsync(CancellationToken cancellationToken = default)
    {
        return GetCommonObjectStore().GetUserSettingsAsync(cancellationToken);
    }

    protected override Task<TModel> GetByIdOverrideAsync<TModel>(Guid id, GetOptions options, CancellationToken cancellationToken)
    {
        if (!IsStaticObject<TModel>())
            return base.GetByIdOverrideAsync<TModel>(id, options, cancellationToken);

        // Matches the settings object by its IUniqueModel id, and yields null when the id differs.
        return GetStaticObjectAsync<TModel>(model => model.Cast<IUniqueModel>().UniqueId == id, cancellationToken);
    }

    protected override IAsyncEnumerable<TModel> GetByIdsOverrideAsync<TModel>(ICollection<Guid> ids, GetOptions options, CancellationToken cancellationToken)
    {
        if (!IsStaticObject<TModel>())
            return base.GetByIdsOverrideAsync<TModel>(ids, options, cancellationToken);

        return GetStaticObjectByIdsAsync<TModel>(ids, cancellationToken);
    }

    /// <summary>
    /// Yields zero or one item however many ids are given, because only one settings object exists.
    /// A null ids collection matches it unconditionally.
    /// </summary>
    private async IAsyncEnumerable<TModel> GetStaticObjectByIdsAsync<TModel>(ICollection<Guid> ids,
        [EnumeratorCancellation]
        CancellationToken cancellationToken)
        where TModel : class
    {
        var model = await GetStaticObjectAsync<TModel>(m =>
        {
            if (ids == null)
                return true;

            var uniqueId = m.Cast<IUniqueModel>().UniqueId;
            return ids.Contains(uniqueId);
        }, cancellationToken).ConfigureAwait(false);
        if (model is not null)
            yield return model;
    }

    protected override IAsyncEnumerable<TModel> GetByNamesOverrideAsync<TModel>(ICollection<string> fullNames, GetOptions options, CancellationToken cancellationToken = default)
    {
        if (!IsStaticObject<TModel>())
            return base.GetByNamesOverrideAsync<TModel>(fullNames, options, cancellationToken);

        return GetStaticObjectByNameAsync<TModel>(fullNames, cancellationToken);
    }

    private async IAsyncEnumerable<TModel> GetStaticObjectByNameAsync<TModel>(ICollection<string> fullNames,
        [EnumeratorCancellation]
        CancellationToken cancellationToken)
        where TModel : class
    {
        // Compares the PropertyObject Name with each requested full name. For example, the
        // settings object is yielded only if its Name is in fullNames.
        var model = await GetStaticObjectAsync<TModel>(m =>
        {
            var name = m.Cast<PropertyObject>().Name;
            return fullNames.Contains(name);
        }, cancellationToken).ConfigureAwait(false);
        if (model is not null)
            yield return model;
    }

    protected override IAsyncEnumerable<TModel> GetByFilterOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate, GetOptions options, CancellationToken cancellationToken)
    {
        if (!IsStaticObject<TModel>())
            return base.GetByFilterOverrideAsync<TModel>(predicate, options, cancellationToken);

        return GetStaticObjectByFilterAsync(predicate, cancellationToken);
    }

    private async IAsyncEnumerable<TModel> GetStaticObjectByFilterAsync<TModel>(Expression<Func<TModel, bool>> predicate,
        [EnumeratorCancellation]
        CancellationToken cancellationToken)
        where TModel : class
    {
        // The predicate expression is compiled inside the filter on each call. A null predicate
        // matches the settings object.
        var model = await GetStaticObjectAsync(
            (TModel m) => predicate != null ? predicate.Compile()(m) : true, cancellationToken)
            .ConfigureAwait(false);
        if (model is not null)
            yield return model;
    }

    protected override Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync<TModel>(ICollection<Guid> objectIds, CancellationToken cancellationToken)
    {
        if (!IsStaticObject<TModel>())
            return base.GetSourceMetadataOverrideAsync<TModel>(objectIds, cancellationToken);

        return GetStaticObjectMetadataAsync<TModel>(objectIds, cancellationToken);
    }

    /// <summary>
    /// Example: if objectIds contains the settings id, the result holds one entry keyed by that
    /// object's UniqueId; otherwise the dictionary is empty.
    /// </summary>
    private async Task<IDictionary<Guid, ObjectMetadata>> GetStaticObjectMetadataAsync<TModel>(ICollection<Guid> objectIds, CancellationToken cancellationToken)
         where TModel : class
    {
        var result = new Dictionary<Guid, ObjectMetadata>();
        var model = await GetStaticObjectByIdsAsync<TModel>(objectIds, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (model is null)
            return result;

        var obj = model.Cast<PropertyObject>();
        result[obj.UniqueId] = ObjectMetadata.FromPropertyObject(obj);

        return result;
    }

    /// <summary>
    /// Only UserSettings is supported, and any other type throws NotSupportedException. A null
    /// filter returns the object as is, and a filter that rejects it returns default (null).
    /// </summary>
    private async Task<TModel> GetStaticObjectAsync<TModel>(Func<TModel, bool> filter, CancellationToken cancellationToken)
        where TModel : class
    {
        var modelType = typeof(TModel);
        PropertyObject model;
        if (modelType == typeof(UserSettings))
        {
            model = await GetUserSettingAsync(cancellationToken).ConfigureAwait(false);
        }
        else
            throw new NotSupportedException(ServiceErrorMessages.InvalidType(modelType));

        var result = model.Cast<TModel>();

        if (filter is not null && !filter(result))
            return default;

        return result;
    }

    /// <summary>
    /// Chooses the route for every read and patch override. A new static type would also need a
    /// branch in GetStaticObjectAsync, or it would throw there.
    /// </summary>
    private static bool IsStaticObject<TModel>()
    {
        var modelType = typeof(TModel);
        return modelType == typeof(UserSettings);
    }

    public Task<bool> IsValidSecurityLevelAsync(int securityLevel, CancellationToken cancellationToken = default)
    {
        // The check is delegated to the group repository. The cast requires the repository factory
        // to return a UserGroupRepository for UserGroup.
        var repository = CreateRepository<UserGroup>().Cast<UserGroupRepository>();
        return repository.IsValidSecurityLevel(securityLevel, cancellationToken);
    }

    protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions)
    {
        // Null options leave limits enforced. Only an explicit IgnoreLimits of true skips the
        // checks.
        if (operationOptions?.IgnoreLimits ?? false)
            return;

        // Switches on the short type name. Types other than User and UserGroup are added without
        // any limit check.
        switch (typeof(TModel).Name)
        {
            case "User":
                // Groups the new users by target group. For example, two users for group A and one
                // for group B give (A, 2) and (B, 1), and each pair is checked separately against
                // the per-group limit.
                var modelsByGroup = models.Cast<User>().GroupBy(model => model.GroupId, model => model,
                    (id, value) => (groupId: id, userCount: value.Count()));
                foreach (var item in modelsByGroup)
                    await ValidateUserCountAsync(item.groupId, item.userCount).ConfigureAwait(false);
                break;

            case "UserGroup":
                await ValidateGroupCountAsync(models.Count).ConfigureAwait(false);
                break;
        }
    }

    private async Task ValidateUserCountAsync(Guid groupId, int addedCount)
    {
        // Counts the users already stored in this group, then adds the incoming count.
        var userCount = await GetCountAsync<User>(user => user.GroupId == groupId).ConfigureAwait(false);
        // Example: with a limit of 50 and 49 existing users, adding 2 gives 51 and throws, while
        // adding 1 reaches exactly 50 and passes.
        if (userCount + addedCount > ServiceDependencies.Limits.UserPerGroup)
        {
            // The group name is fetched only to build the error message, and it is null if no
            // group matches the id.
            var groupName = await GetByFilterAsync<UserGroup, string>(grp => grp.UniqueId == groupId, grp => grp.Name).FirstOrDefaultAsync().ConfigureAwait(false);
            throw new ApplicationLimitExceededException(ServiceErrorMessages
                .ApplicationLimitExceededForModule(ObjectType.User.ToString(), groupName, ServiceDependencies.Limits.UserPerGroup),
                ServiceDependencies.Limits.UserPerGroup);
        }
    }

    private async Task ValidateGroupCountAsync(int addedCount)
    {
        // Counts every stored group, not just one group's members, since this limit is global.
        var groupCount = await GetAllCountAsync<UserGroup>().ConfigureAwait(false);
        // Same rule as the user check: an exact match with the limit is allowed, and only
        // exceeding it throws.
        if (groupCount + addedCount > ServiceDependencies.Limits.UserGroup)
            throw new ApplicationLimitExceededException(ServiceErrorMessages
                .ApplicationLimitExceededForModule(ObjectType.UserGroup.ToString(), ServiceDependencies.Limits.UserGroup),
                ServiceDependencies.Limits.UserGroup);
    }

    private UserManagementObjectStore GetCommonObjectStore()
    {
        // Builds a new store from the factory, this service's StoreInfo and the service itself, so
        // no store instance is kept between calls.
        return new UserManagementObjectStore(_objectStoreFactory, StoreInfo, this);
    }
}
