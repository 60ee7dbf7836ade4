/*
 * Builds the binding point, an object path plus a property path, for a screen binding that writes
 * to or reads from a local variable. A target binding maps straight to LocalVariables plus the
 * target name. A source binding is first tested for an indirect expression. If one is found, an
 * ExpressionGenerator resolves the object type, name and property. Otherwise the first binding
 * source is used, and its local variable is registered in the screen output before the point is
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.CodeGeneration
{
    internal class LocalVariableBindingScriptGenerator : BindingScriptGeneratorBase
    {
        /// <summary>
        /// The target path is always LocalVariables followed by the target object name, and unlike
        /// the source path it involves no registration step.
        /// </summary>
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            return Task.FromResult(new BindingPointItem { Object = new List<string> { "LocalVariables", bindingContext.TargetObjectName } , Property = GetProperties(bindingContext.PropertyFullName) });
        }

        public override async Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // A non-null node means the binding text is an indirect expression, whose object is
            // only known after the expression is evaluated.
            Domain.Core.BindingSystem.ScriptNode indirectScriptNode = await Domain.Core.BindingSystem.ExpressionHelper.GetIndirectExpressionScriptNodeAsync(bindingContext.BindingText).ConfigureAwait(false);
            if(indirectScriptNode != null)
            {
                // The binding is rebuilt as a two-way Expression binding over the same text and
                // sources, so the generator resolves the indirect node against them.
                ExpressionGenerator exprGenerator = new ExpressionGenerator(new Domain.Core.PropertySystem.BindingValue(Domain.Core.BindingSystem.BindingType.Expression, bindingContext.BindingText, Domain.Core.BindingSystem.BindingMode.TwoWays, null, null, null, false)
                {
                    BindingSources = bindingContext.Sources
                },
                    bindingContext.Context,
                    bindingContext.ScreenId,
                    bindingContext.ServiceFactory,
                    screenOutput);

                // All three keys must be present in the node info. A missing key aborts generation
                // with an exception tied to the indirect node.
                IDictionary<string, object?> indirectNodeInfo = await exprGenerator.GenerateScriptNodeInfoAsync(indirectScriptNode).ConfigureAwait(false);
                if (!indirectNodeInfo.TryGetValue("ObjectType", out var objectType))
                    throw CodeGenerationExceptionHelper.CreateException("ObjectType is required", indirectScriptNode, screenOutput);
                if (!indirectNodeInfo.TryGetValue("TargetProperty", out var property))
                    throw CodeGenerationExceptionHelper.CreateException("Property is required", indirectScriptNode, screenOutput);
                if (!indirectNodeInfo.TryGetValue("ObjectName", out var objectName))
                    throw CodeGenerationExceptionHelper.CreateException("ObjectName is required", indirectScriptNode, screenOutput);
                

                // The object path comes from the resolved type and name. The property path is the
                // TargetProperty value when it is a list, and null otherwise, without an error.
                return new BindingPointItem { Object = new List<string> { objectType!.ToString(), objectName!.ToString() }, Property = (property as IList)?.Cast<object?>().ToList()};
            }
            else
            {
                return await GetNonIndirectSourceScriptAsync(bindingContext, screenOutput).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles the direct case using only the first binding source; any further sources are
        /// ignored.
        /// </summary>
        private async Task<BindingPointItem> GetNonIndirectSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            // With no source, an empty binding point is returned rather than an error.
            if (source == default(Domain.Core.BindingSystem.BindingSource))
            {
                return new BindingPointItem();
            }

            // Registering the variable needs its id, so a source without an ObjectId is rejected.
            if (!source.ObjectId.HasValue)
                throw CodeGenerationExceptionHelper.CreateException("ObjectId cannot be null", screenOutput);
            var variableService = bindingContext.ServiceFactory.GetService<ILocalVariableService>(bindingContext.Context.StoreInfo, bindingContext.ScreenId);
            // Registers the variable in the screen output's local variable section. Any result of
            // this call is not kept, and the point is built from the source's names.
            await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(screenOutput, source.ObjectId.Value, source.ObjectFullName, source.PropertyFullName, variableService, bindingContext.Context, bindingContext.ScreenId).ConfigureAwait(false);

            return new BindingPointItem { Object = new List<string> { "LocalVariables", source.ObjectFullName}, Property = GetProperties(source.PropertyFullName) };
        }
    }
}
