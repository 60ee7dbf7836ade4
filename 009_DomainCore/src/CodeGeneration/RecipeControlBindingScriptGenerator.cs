/*
 * Provides the recipe-control step for the recipe binding base: each call adds a RecipeControlInfo
 * for the bound object to the screen output, after rejecting a null property name.
 */
namespace Domain.Core.CodeGeneration
{
    internal class RecipeControlBindingScriptGenerator : RecipeBindingScriptGeneratorBase
    {
        protected override void PopulateObjectInfo(string propertyFullName, string objectFullName, ScreenOutput screenOutput)
        {
            if (propertyFullName == null) throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", screenOutput);
            screenOutput.AddRecipe(new RecipeControlInfo(objectFullName, "RecipeControl", 1L));
        }
    }
}
