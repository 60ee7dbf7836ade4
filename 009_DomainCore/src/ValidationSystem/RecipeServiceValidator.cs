/*
 * Offers the store's recipe control as the one object to validate and asks for counts of recipes
 * and recipe groups. The recipe service is fetched from the service factory for the current store
 * on each call, and nothing is cached, so every call queries again. The count request first loads
 * the recipe group ids returned by the service and passes that same list as parent ids for both
 * counted types.
 */
using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.RecipeManagement;
using Domain.Core.SystemArchitecture;
using Domain.Core.PropertySystem;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem {
    internal class RecipeServiceValidator : BaseServiceValidator {
        public RecipeServiceValidator(IValidationContext validationContext) : base(validationContext) {
        }

        public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default) {
            // Only the first recipe control is taken; if the store has none, the result is null
            // and nothing is reported.
            var recipeControl = await ValidationContext.ServiceFactory.GetService<IRecipeService>(ValidationContext.StoreInfo).GetByIdsAsync<RecipeControl>(null, null, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (recipeControl == null) {
                return Array.Empty<ChangeInfoCollection>();
            }
            var collection = new ChangeInfoCollection(ValidationContext.StoreInfo, default);
            // The single change is marked as an addition and carries the control's id and name.
            collection.AddRange(ChangeType.Add, new[] { new ChangeInfo(ObjectType.RecipeControl, recipeControl.UniqueId, recipeControl.Name) });
            return new[] { collection };
        }

        public override async Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default) {
            // Recipes and recipe groups share this one list, so both counts are checked against
            // the same group ids.
            var parentIds = await GetParentIdsForObjectTypeAsync(cancellationToken).ConfigureAwait(false);
            return new List<CountValidationInfo> {
                new CountValidationInfo(ObjectType.Recipe, null, parentIds),
                new CountValidationInfo(ObjectType.RecipeGroup, null, parentIds)
            };
        }

        /// <summary>
        /// Queries with a null filter, projecting each RecipeGroup to its UniqueId, and awaits the
        /// list so it can be returned as an ICollection.
        /// </summary>
        private async Task<ICollection<Guid>> GetParentIdsForObjectTypeAsync(CancellationToken cancellationToken) {
            return await ValidationContext.ServiceFactory.GetService<IRecipeService>(ValidationContext.StoreInfo).GetByFilterAsync(null, (RecipeGroup g) => g.UniqueId, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
