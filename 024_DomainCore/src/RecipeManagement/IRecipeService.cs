/*
 * Recipe operations layered on the base and paged-data service contracts: a capacity check and
 * total count, ingredient insertion and reordering within a group, and import and export of groups
 * and families. The explicit public modifiers match the default accessibility of interface members
 * and change nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.RecipeManagement
{
    public interface IRecipeService : IServiceBase, IPagedDataProviderService
    {
        /// <summary>
        /// Lets a caller ask, before adding, about the number of recipe data items it plans to add.
        /// </summary>
        public Task<bool> CanAddRecipeDataAsync(int recipeDataCountToAdd, CancellationToken cancellationToken = default);

        public Task<int> GetRecipeDataTotalCountAsync(CancellationToken cancellationToken = default);

        public Task<ChangeInfoCollection> InsertIngredientsAsync(IList<Ingredient> ingredients, Guid groupId,
            long startOrder, AddOperationOptions options = null,
            CancellationToken cancellationToken = default);

        public Task<ExportResult> ExportGroupAsync(ExportGroupInfo exportGroupInfo,
            CancellationToken cancellationToken = default);

        public Task<ExportResult> ExportFamilyAsync(ExportFamilyInfo exportFamilyInfo,
            CancellationToken cancellationToken = default);

        public Task<ImportResult> ImportGroupsAsync(ImportGroupsInfo importGroupsInfo,
            CancellationToken cancellationToken = default);

        public Task<ImportResult> ImportFamilyAsync(ImportFamilyInfo importFamilyInfo,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes both ingredient unique ids plus their group id and returns a change set, as
        /// insertion does.
        /// </summary>
        public Task<ChangeInfoCollection> SwapOrderAsync(Guid ingredient1UniqueId, Guid ingredient2UniqueId,
            Guid groupId, CancellationToken cancellationToken = default);
    }
}
