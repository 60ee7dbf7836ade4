/*
 * Change result for recipe patches that also collects the RecipeDataEntity rows to be written
 * back.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.RecipeManagement;

internal sealed class RecipePatchResult<T> : ChangeResult<T> where T : class
{
    public RecipePatchResult(StoreInfo storeInfo) : base(storeInfo, null)
    {
    }

    public IList<RecipeDataEntity> RecipeDataToUpdate { get; } = new List<RecipeDataEntity>();
}
