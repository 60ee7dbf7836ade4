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
/// Publishes a recipe family's id and label as source-information properties. A family has no
/// parent link to add.
/// </summary>
internal class RecipeFamilySourceInfoProvider : SourceInfoProviderBase<IRecipeService, RecipeFamily>
{
    public RecipeFamilySourceInfoProvider(IRecipeService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, RecipeFamily model)
    {
        // Property names come from nameof, so renaming a model member also renames the published
        // property that consumers look up.
        properties.SetValue(nameof(RecipeFamily.Id), model.Id, PrimitiveType.Guid);
        properties.SetValue(nameof(RecipeFamily.Label), model.Label, PrimitiveType.UnlimitedText);
    }
}
