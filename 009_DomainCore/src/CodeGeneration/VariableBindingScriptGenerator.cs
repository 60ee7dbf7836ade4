/*
 * Builds binding points for variables under a Variables object. For direct bindings, the variable
 * is registered in the screen output through CodeGeneratorHelper, using the context's property
 * value cache, before the path is returned. A source binding is first tested for an indirect
 * expression. If one is found, an ExpressionGenerator resolves the object type, name and property,
 * and no variable is registered. Otherwise the first binding source is used.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class VariableBindingScriptGenerator : BindingScriptGeneratorBase
    {
        /// <summary>
        /// The target variable is registered by its id and name before the path Variables followed
        /// by that name is returned.
        /// </summary>
        public override async Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(screenOutput, bindingContext.Context.PropertyValueCache, bindingContext.TargetObjectId, bindingContext.TargetObjectName).ConfigureAwait(false);
            return new BindingPointItem { Object = new System.Collections.Generic.List<string> { "Variables", bindingContext.TargetObjectName }, Property = GetProperties(bindingContext.PropertyFullName) };
        }

        public override async Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // A null node means a direct binding, which is handled by
            // GetNonIndirectSourceScriptAsync.
            ScriptNode indirectScriptNode = await ExpressionHelper.GetIndirectExpressionScriptNodeAsync(bindingContext.BindingText).ConfigureAwait(false);
            if (indirectScriptNode != null)
            {
                // The binding is rebuilt as a two-way binding of type Variable over the same text
                // and sources, so the generator resolves the node in that context.
                ExpressionGenerator exprGenerator = new ExpressionGenerator(new Domain.Core.PropertySystem.BindingValue(Domain.Core.BindingSystem.BindingType.Variable, bindingContext.BindingText, Domain.Core.BindingSystem.BindingMode.TwoWays, null, null, null, false)
                {
                    BindingSources = bindingContext.Sources
                },
                    bindingContext.Context,
                    bindingContext.ScreenId,
                    bindingContext.ServiceFactory,
                    screenOutput);
                
                var indirectNodeInfo = await exprGenerator.GenerateScriptNodeInfoAsync(indirectScriptNode).ConfigureAwait(false);

                // ObjectType, TargetProperty and ObjectName must all be present. A missing key
                // throws an exception tied to the indirect node.
                if (!indirectNodeInfo.TryGetValue("ObjectType", out var objectType))
                    throw CodeGenerationExceptionHelper.CreateException("ObjectType is required", indirectScriptNode, screenOutput);
                if (!indirectNodeInfo.TryGetValue("TargetProperty", out var property))
                    throw CodeGenerationExceptionHelper.CreateException("TargetProperty is required", indirectScriptNode, screenOutput);
                if (!indirectNodeInfo.TryGetValue("ObjectName", out var objectName))
                    throw CodeGenerationExceptionHelper.CreateException("ObjectName is required", indirectScriptNode, screenOutput);
                
                // A TargetProperty that is not a list gives a null property path rather than an
                // error.
                return new BindingPointItem { Object = new System.Collections.Generic.List<string> { objectType!.ToString(), objectName!.ToString() }, Property = (property as IList)?.Cast<object?>().ToList()};
            }
            else
            {
                return await GetNonIndirectSourceScriptAsync(bindingContext, screenOutput).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only the first source is used. A missing source returns an empty point, and a source
        /// without an ObjectId is rejected because registration needs that id.
        /// </summary>
        private async Task<BindingPointItem> GetNonIndirectSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source == default(BindingSource))
            {
                return new BindingPointItem();
            }

            if (!source.ObjectId.HasValue)
                throw CodeGenerationExceptionHelper.CreateException("Id cannot be null", screenOutput);

            // Registration uses the source's id and name, and any value the helper returns is not
            // kept here.
            await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(screenOutput, bindingContext.Context.PropertyValueCache, source.ObjectId.Value, source.ObjectFullName).ConfigureAwait(false);
            return new BindingPointItem { Object = new System.Collections.Generic.List<string> { "Variables", source.ObjectFullName }, Property = GetProperties(source.PropertyFullName) };
        }
    }
}
