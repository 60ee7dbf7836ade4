using Domain.Core.Common;
using Domain.Core.Common.Contracts;
using Domain.Core.Exceptions.Internal;
using Domain.Core.RecipeManagement.DataBuilder.Contracts;
using Domain.Core.RecipeManagement.DataBuilder.Extensions;
using Domain.Core.RecipeManagement.DataBuilder.Providers;
using Domain.Core.RecipeManagement.Handlers;
using Domain.Core.RecipeManagement.Runtime;
using Domain.Core.Calvitro.Events;
using Domain.Core.Calvitro.RecipeManagement;
using Domain.Core.Calvitro.RecipeManagement.Repository;
using Domain.Core.Calvitro.RecipeManagement.Repository.Db;
using Domain.Core.Calvitro.RecipeManagement.Repository.Db.Ko;
using Domain.Core.Calvitro.RecipeManagement.Repository.Db.Model;
using Domain.Core.Calvitro.RecipeManagement.Repository.Model;
using Domain.Core.Calvitro.RecipeManagement.Repository.Model.Ko;
using Domain.Core.Calvitro.RecipeManagement.Runtime;
using Domain.Core.Calvitro.RecipeManagement.Runtime.Contracts;
using Domain.Core.Common.SourceInfo;
using Domain.Core.Common.Contracts;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement;

/// <summary>
/// Publishes a recipe's group link, id and label, in the same shape as the group provider one level
/// up.
/// </summary>
internal class RecipeSourceInfoProvider : SourceInfoProviderBase<IRecipeService, Recipe>
{
    public RecipeSourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, Recipe model)
    {
        // The group link is a signed integer, unlike the recipe's own Guid id.
        properties.SetValue(nameof(Recipe.GroupId), model.GroupId, PrimitiveType.SignedInteger);
        properties.SetValue(nameof(Recipe.Id), model.Id, PrimitiveType.Guid);
        properties.SetValue(nameof(Recipe.Label), model.Label, PrimitiveType.UnlimitedText);
    }
}
