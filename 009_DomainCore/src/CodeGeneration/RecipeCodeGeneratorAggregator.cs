/*
 * Supplies the recipe generators: a database generator for the file "Recipe.db" and the Lua
 * generator for recipe controls, returned as an already-completed task.
 */
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class RecipeCodeGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        internal RecipeCodeGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
        {
            return Task.FromResult<IList<IComponentCodeGenerator>>(new List<IComponentCodeGenerator>
            {
                new RecipeDbCodeGenerator(ServiceFactory, CodeGenerationContext, "Recipe.db"),
                new RecipeLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
            });
        }
    }
}
