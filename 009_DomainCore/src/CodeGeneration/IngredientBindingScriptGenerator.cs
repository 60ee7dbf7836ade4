/*
 * Generates both binding sides for recipe ingredients, addressing them as Recipes.<name>. The
 * target side uses the target object's name directly. The source side first checks the first
 * source and registers its recipe ingredient info with the screen output. It then uses the
 * source's full object name as the name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.CodeGeneration;

namespace Domain.Core.CodeGeneration
{
    internal class IngredientBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        /// <inheritdoc />
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Recipes", bindingContext.TargetObjectName },
                                       Property = GetProperties(bindingContext.PropertyFullName)
                                   });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source is null)
            {
                return Task.FromResult(new BindingPointItem());
            }

            // This runs before GetProperties in the initializer below. A null PropertyFullName is
            // therefore reported through the code generation exception helper before it is ever
            // parsed.
            var name = PopulateRecipeIngredientInfoAsync(source, screenOutput);

            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Recipes", name },
                                       Property = GetProperties(source.PropertyFullName)
                                   });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requires a non-null property path, a non-null object id, and an object full name of
        /// exactly three dotted parts. Each failure throws an exception built with the screen
        /// output.
        /// </summary>
        private static string PopulateRecipeIngredientInfoAsync(
            BindingSystem.BindingSource bindingSource,
            ScreenOutput screenOutput)
        {
            if (bindingSource.PropertyFullName is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", screenOutput);
            }

            if (bindingSource.ObjectId is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ObjectId cannot be null", screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            var nameSplit = objectFullName.Split('.');
            // For example, "R.S.I" passes, while "R.S" or "R.S.I.J" throws with the actual and
            // expected part counts in the message.
            if (nameSplit.Length != 3)
            {
                throw CodeGenerationExceptionHelper.CreateException(
                                                                    $"ObjectFullName does not contain the required parts. ObjectFullName: {objectFullName}, Actual Parts:{nameSplit.Length}, Expected Parts: {3}",
                                                                    screenOutput);
            }

            var ingredientId = nameSplit[2];
            // The info carries the full name, the object type's enum name and the three segments
            // in order. The returned name is the unchanged full name, not any single segment.
            var recipeInfoKey = new RecipeIngredientInfo(
                                                         objectFullName,
                                                         bindingSource.ObjectType.ToString(),
                                                         nameSplit[0],
                                                         nameSplit[1],
                                                         ingredientId);
            screenOutput.AddRecipe(recipeInfoKey);

            return objectFullName;
        }

        #endregion
    }
}
