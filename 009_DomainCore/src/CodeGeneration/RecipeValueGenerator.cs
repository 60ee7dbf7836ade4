/*
 * Builds action items for value blocks bound to recipe data and records each binding on the screen
 * output. The block type given to the constructor picks one of two builders: "Recipe" uses the
 * ingredient path and "RecipeControl" the control path. Any other value throws a code-generation
 * exception when an action is requested. Both paths take the first binding source of Value,
 * require a property path, and add a recipe record to screenOutput. They then return an item
 * holding the full object name and the dotted property path split into names. The script-info
 * method returns null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    class RecipeValueGenerator : IScriptGenerator
    {
        /// <summary>
        /// Matched by exact, case-sensitive comparison in GetActionInfoInternalAsync; a null value
        /// falls to the default branch and throws there.
        /// </summary>
        private readonly string _recipeBlockType;

        /// <summary>
        /// No validation happens here; an unsupported block type is only reported when an action is
        /// generated.
        /// </summary>
        public RecipeValueGenerator(string recipeBlockType)
        {
            _recipeBlockType = recipeBlockType;
        }

        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Recipe blocks add no script-level info; null is returned once the arguments pass.
            return Task.FromResult<object>(null);
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return GetActionInfoInternalAsync(scriptBlock, screenOutput);
        }

        private Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            // Both builders run synchronously, and their results are wrapped in completed tasks.
            switch (_recipeBlockType)
            {
                case "Recipe":
                    return Task.FromResult(GetRecipeIngredientInfo(scriptBlock, screenOutput));
                case "RecipeControl":
                    return Task.FromResult(GetRecipeControlInfo(scriptBlock, screenOutput));
                default:
                    // The message names the rejected type and is built through the helper, so it
                    // carries the block and screen output context.
                    throw CodeGenerationExceptionHelper.CreateException(
                        $"{_recipeBlockType} is not a valid Recipe Block", scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// Control path: unlike the ingredient path, it requires neither an ObjectId nor any
        /// particular shape of object name.
        /// </summary>
        private static object GetRecipeControlInfo(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            BindingValue value;
            if (!scriptBlock.TryGetValue("Value", out value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value",
                    screenOutput);
            }

            var bindingSources = value.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock,
                    screenOutput);
            }

            // Only the first source is used; a null PropertyFullName throws through the
            // code-generation helper rather than as InvalidOperationException.
            var bindingSource = bindingSources.First();
            string propertyName = bindingSource.PropertyFullName;
            if (propertyName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", scriptBlock,
                    screenOutput);
            }

            var objectName = bindingSource.ObjectFullName;
            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            // The control is recorded with its full name, the source's object type as text and the
            // literal 1 as the third argument. All checks have already passed at this point.
            screenOutput.AddRecipe(new RecipeControlInfo(objectName, bindingSource.ObjectType.ToString(), 1));

            var splittedPropertyNames = propertyName.Split(new[] { '.' });
            var result = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = objectName
            };
            result.PropertyNames.AddRange(splittedPropertyNames);
            return result;
        }

        /// <summary>
        /// Ingredient path: requires an ObjectId, a property path, and an object full name of
        /// exactly three dot-separated parts.
        /// </summary>
        private static object GetRecipeIngredientInfo(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            BindingValue value;
            if (!scriptBlock.TryGetValue("Value", out value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value",
                    screenOutput);
            }

            var bindingSources = value.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock,
                    screenOutput);
            }

            var bindingSource = bindingSources.First();
            if (bindingSource.ObjectId == null)
            {
                throw CodeGenerationExceptionHelper.CreateException(
                    "ObjectId of BindingSource cannot be null in code generation", scriptBlock, screenOutput);
            }

            string propertyName = bindingSource.PropertyFullName;
            if (propertyName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", scriptBlock,
                    screenOutput);
            }

            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            string objectName = bindingSource.ObjectFullName;
            // E.g. "A.B.C" splits into three parts that are passed separately to
            // RecipeIngredientInfo; "A.B" or "A.B.C.D" throws, with the actual count in the
            // message.
            var names = objectName.Split(new[] { '.' });
            if(names.Length != 3)
            {
                throw CodeGenerationExceptionHelper.CreateException(
                    $"ObjectFullName does not contain the required parts. ObjectFullName: {objectName}, Actual Parts: {names.Length}, Expected Parts: {3}", 
                    scriptBlock, screenOutput);
            }
            // The record is added only after every check passes, so a rejected block leaves
            // screenOutput unchanged.
            screenOutput.AddRecipe(new RecipeIngredientInfo(objectName, bindingSource.ObjectType.ToString(), names[0], names[1], names[2]));

            // The property path is split on dots as given, while the object name is kept whole,
            // not trimmed.
            var splittedPropertyNames = propertyName.Split(new[] {'.'});
            var result = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = objectName
            };
            result.PropertyNames.AddRange(splittedPropertyNames);
            return result;
        }
    }
}
