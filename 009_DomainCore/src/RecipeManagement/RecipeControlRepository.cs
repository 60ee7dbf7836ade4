/*
 * Stores RecipeControl models through the shared repository base and converts between models and
 * entities with RecipeModelFactory. Every read by id, name or filter passes the base results
 * through FillRecipeControlIdInfoAsync. That step resolves the model's FamilyID, GroupID and
 * RecipeID values against the family, group and recipe tables and records how far the chain
 * resolves. The add, update-preparation and delete hooks throw NotSupportedException, so only
 * patching changes data. A patch is applied to the model and copied onto the entity, and after the
 * bulk update the first patched model has its id info refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

internal class RecipeControlRepository : RepositoryBase<RecipeControl, RecipeControlEntity>
{
    /// <summary>
    /// Only entity-to-model conversion needs this instance; model-to-entity conversion goes through
    /// static RecipeModelFactory methods.
    /// </summary>
    private readonly RecipeModelFactory _modelFactory;

    public RecipeControlRepository(string dbPath, StoreInfo storeInfo, IServiceDependencies serviceDependencies) : base(dbPath, storeInfo, serviceDependencies)
    {
        var propertyObjectFactory = serviceDependencies.ServiceFactory.GetService<IPropertyObjectFactory>(storeInfo);
        _modelFactory = new RecipeModelFactory(propertyObjectFactory);
    }

    public override ObjectType ObjectType => ObjectType.RecipeControl;

    public override string NamePrefix => "RecipeControl";

    protected override RecipeControlEntity ConvertToEntity(RecipeControl model) => RecipeModelFactory.ConvertToEntity(model);

    protected override RecipeControl ConvertToModel(RecipeControlEntity entity) => _modelFactory.ConvertToModel(entity);

    /// <summary>
    /// Paging queries read through RecipeViewDbContext, while all other operations use
    /// RecipeDbContext; both receive this repository's StoreInfo.
    /// </summary>
    protected override DbContextBase CreatePagingDbContext() => new RecipeViewDbContext(DbFullPath) { StoreInfo = StoreInfo };

    protected override DbContextBase CreateDbContext() => new RecipeDbContext(DbFullPath) { StoreInfo = StoreInfo };

    /// <summary>
    /// Each read override runs the base query and hands its results, along with the same dbContext,
    /// to the id-info step, so the lookups run in that context.
    /// </summary>
    protected override IAsyncEnumerable<RecipeControl> GetByIdsOverrideAsync(
        ICollection<Guid> ids, DbContext dbContext, GetOptions options, CancellationToken cancellationToken) =>
        FillRecipeControlIdInfoAsync(base.GetByIdsOverrideAsync(ids, dbContext, options, cancellationToken),
            dbContext, cancellationToken);

    protected override IAsyncEnumerable<RecipeControl> GetByNamesOverrideAsync(
        ICollection<string> fullNames, DbContext dbContext, GetOptions options, CancellationToken cancellationToken) =>
        FillRecipeControlIdInfoAsync(base.GetByNamesOverrideAsync(fullNames, dbContext, options, cancellationToken), dbContext, cancellationToken);

    protected override IAsyncEnumerable<RecipeControl> GetByFilterOverrideAsync(
        Expression<Func<RecipeControl, bool>> predicate, DbContext dbContext, GetOptions options, CancellationToken cancellationToken) =>
        FillRecipeControlIdInfoAsync(base.GetByFilterOverrideAsync(predicate, dbContext, options, cancellationToken), dbContext, cancellationToken);

    private static async IAsyncEnumerable<RecipeControl> FillRecipeControlIdInfoAsync(
        IAsyncEnumerable<RecipeControl> recipeControls, DbContext dbContext,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // All base results are buffered first so the per-item lookup queries below do not overlap
        // an open enumeration on the same dbContext, which EF Core does not allow. As a result,
        // nothing is yielded until the whole base sequence has been read.
        var recipeControlList = await recipeControls.ToListAsync(cancellationToken).ConfigureAwait(false);
        foreach (var recipeControl in recipeControlList)
        {
            // Null entries from the base are dropped rather than yielded, so callers can receive
            // fewer items than the base returned.
            if (recipeControl == null)
            {
                continue;
            }

            await FillRecipeControlIdInfoAsync(recipeControl, dbContext, cancellationToken).ConfigureAwait(false);
            yield return recipeControl;
        }
    }

    private static async Task<RecipeControl> FillRecipeControlIdInfoAsync(RecipeControl recipeControl, DbContext dbContext,
        CancellationToken cancellationToken)
    {
        // Each id is null when TryGetValue reports failure; the shared out variable is overwritten
        // by each call before it is read.
        var familyId = recipeControl.TryGetValue<long>("FamilyID", out var value) ? value : (long?) null;
        var groupId = recipeControl.TryGetValue<long>("GroupID", out value) ? value : (long?) null;
        var recipeId = recipeControl.TryGetValue<long>("RecipeID", out value) ? value : (long?) null;
        recipeControl.RecipeControlIdsInfo = await GetRecipeControlIdInfoAsync(dbContext, familyId, groupId,
            recipeId, cancellationToken).ConfigureAwait(false);

        return recipeControl;
    }

    /// <summary>
    /// Walks family, then group, then recipe, and stops at the first absent id or empty level, so
    /// flags after that point are never assigned. Example: familyId 3 exists and groupId 7 is
    /// given, but the family has no groups. HasAnyFamily and IsFamilyFound are set,
    /// HasAnyGroupInFamily is false, and no recipe query runs.
    /// </summary>
    private static async Task<RecipeControlIdsInfo> GetRecipeControlIdInfoAsync(DbContext dbContext,
        long? familyId, long? groupId, long? recipeId, CancellationToken cancellationToken)
    {
        var info = new RecipeControlIdsInfo();
        if (!familyId.HasValue)
        {
            return info;
        }

        // Checking for any family at all lets callers tell an empty table apart from an unknown
        // id.
        info.HasAnyFamily = await dbContext.Set<FamilyEntity>().AsNoTracking().AnyAsync(cancellationToken).ConfigureAwait(false);
        if (!info.HasAnyFamily)
        {
            return info;
        }

        // Numeric ids are translated to UniqueId because groups reference families, and recipes
        // reference groups, by UniqueId. No matching row yields default(Guid), which the next step
        // treats as not found.
        var familyUniqueId = await dbContext.Set<FamilyEntity>().AsNoTracking()
                                            .Where(e => e.Id == familyId)
                                            .Select(e => e.UniqueId)
                                            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        info.IsFamilyFound = familyUniqueId != Guid.Empty;
        if (!(info.IsFamilyFound && groupId.HasValue))
        {
            return info;
        }

        // Groups are scoped to the resolved family, so a group id counts as found only when it
        // exists under that family.
        info.HasAnyGroupInFamily = await dbContext.Set<GroupEntity>().AsNoTracking()
                                                  .AnyAsync(e => e.FamilyId == familyUniqueId, cancellationToken).ConfigureAwait(false);
        if (!info.HasAnyGroupInFamily)
        {
            return info;
        }

        var groupUniqueId = await dbContext.Set<GroupEntity>().AsNoTracking()
                                           .Where(e => e.FamilyId == familyUniqueId && e.Id == groupId.Value)
                                           .Select(e => e.UniqueId)
                                           .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        info.IsGroupFound = groupUniqueId != Guid.Empty;
        if (!(info.IsGroupFound && recipeId.HasValue))
        {
            return info;
        }

        info.HasAnyRecipeInGroup = await dbContext.Set<RecipeEntity>().AsNoTracking()
                                                  .AnyAsync(e => e.GroupId == groupUniqueId, cancellationToken).ConfigureAwait(false);
        if (!info.HasAnyRecipeInGroup)
        {
            return info;
        }

        // The last level only needs existence, so no UniqueId is fetched for the recipe.
        info.IsRecipeFound = await dbContext.Set<RecipeEntity>().AsNoTracking()
                                            .AnyAsync(e => e.GroupId == groupUniqueId && e.Id == recipeId.Value, cancellationToken).ConfigureAwait(false);
        return info;
    }

    /// <summary>
    /// Add is rejected at every stage hook, so creating recipe controls through this repository
    /// throws.
    /// </summary>
    protected override Task<ChangeResult<RecipeControl>> PrepareModelsAndAddAsync(
        IList<RecipeControl> models, AddOperationOptions operationOptions, DbContext dbContext, CancellationToken cancellationToken) =>
        throw new NotSupportedException("Add operation is not supported.");

    protected override Task<ExistingEntityInfo> GetExistingEntityInfoForAddAsync(DbContext dbContext, IList<RecipeControl> models,
        CancellationToken cancellationToken) =>
        throw new NotSupportedException("Add operation is not supported.");

    protected override Task<RecipeControlEntity> PrepareModelsAndChangesForAddAsync(
        RecipeControl model, AddOperationOptions operationOptions, ExistingEntityInfo existingEntityInfo, ChangeResult<RecipeControl> results,
        CancellationToken cancellationToken) =>
        throw new NotSupportedException("Add operation is not supported.");

    /// <summary>
    /// Update preparation also throws, so entity changes come only from
    /// PrepareModelsAndPatchResultsAsync.
    /// </summary>
    protected override Task<RecipeControlEntity> PrepareModelsAndChangesForUpdateAsync(RecipeControl model, RecipeControlEntity entity,
        AddOperationOptions operationOptions, UpdateEntityInfo<RecipeControlEntity> existingEntityInfo, ChangeResult<RecipeControl> patchResult,
        CancellationToken cancellationToken) =>
        throw new NotSupportedException("Update operation is not supported.");

    /// <summary>
    /// After the base writes the entities, id info is refreshed only on the first model in
    /// patchResult.Models. If there are no models, nothing is refreshed.
    /// </summary>
    protected override async Task UpdateBulkAsync(DbContext dbContext, IList<RecipeControlEntity> entities,
        ChangeResult<RecipeControl> patchResult, AddOperationOptions operationOptions, CancellationToken cancellationToken)
    {
        await base.UpdateBulkAsync(dbContext, entities, patchResult, operationOptions, cancellationToken).ConfigureAwait(false);

        var recipeControl = patchResult.Models.Values.FirstOrDefault();
        if (recipeControl is null)
        {
            return;
        }

        await FillRecipeControlIdInfoAsync(recipeControl, dbContext, cancellationToken).ConfigureAwait(false);
    }

    protected override Task<RecipeControlEntity> PrepareModelsAndPatchResultsAsync(
        RecipeControlEntity entity, RecipeControl model,
        PatchEntityInfo<RecipeControlEntity, RecipeControl> existingEntityInfo, IPatch<RecipeControl> patch,
        ChangeResult<RecipeControl> patchResults)
    {
        // Patches are applied to the model, and change entries built from it by CreateChangeInfo
        // are recorded in patchResults. The entity is then rebuilt from the patched model. Because
        // the work is synchronous, the result is wrapped in Task.FromResult.
        PatchHelper.ApplyPatches(model, patch, () => CreateChangeInfo(model), patchResults);
        entity = RecipeModelFactory.UpdateEntity(entity, model);
        return Task.FromResult(entity);
    }

    protected override ChangeInfo CreateChangeInfo(RecipeControl model) => ChangeInfo.FromPropertyObject(model);

    /// <summary>
    /// Delete is not supported, so no change-info query is ever built.
    /// </summary>
    protected override IQueryable<ChangeInfo> BuildChangeInfoQueryForDelete(IQueryable<RecipeControlEntity> deleteQuery) =>
        throw new NotSupportedException("Delete operation is not supported.");

    protected override Task<Dictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync(
        ICollection<Guid> objectIds, DbContext dbContext, CancellationToken cancellationToken)
    {
        // Metadata has no parent and is keyed by UniqueId; ids without a matching row are simply
        // absent from the dictionary.
        return dbContext.Set<RecipeControlEntity>().AsNoTracking()
                        .Where(r => objectIds.Contains(r.UniqueId))
                        .Select(r => new ObjectMetadata(ObjectType, null, r.UniqueId, r.Name))
                        .ToDictionaryAsync(x => x.UniqueId, cancellationToken);
    }
}
