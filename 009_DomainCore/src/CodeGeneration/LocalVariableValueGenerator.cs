/*
 * Produces the action item for a value block bound to a local variable, taking one of two paths.
 * If the binding text yields an indirect expression node, an ExpressionGenerator evaluates it, and
 * its ObjectType, ObjectName and TargetProperty entries fill the item. Otherwise the first direct
 * binding source is used. It is handed to BindingGeneratorHelper to populate the local variable
 * section of the screen output, and then its object full name and dotted property path become the
 * item. The local variable service is resolved once in the constructor for the context's store and
 * the given screen, and is shared by every call on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.VariableManagement;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.CodeGeneration
{
    partial class LocalVariableValueGenerator : IScriptGenerator
    {
        /// <summary>
        /// The screen id is passed to the expression generator and the local variable helper; the
        /// same id scopes the local variable service resolved in the constructor.
        /// </summary>
        private readonly Guid _screenGuid;
        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly IServiceFactory _serviceFactory;
        private readonly ILocalVariableService _localVariableService;

        public LocalVariableValueGenerator(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext,
            Guid screenId)
        {
            _serviceFactory = serviceFactory ?? throw ArgumentNull(nameof(serviceFactory));
            _codeGenerationContext = codeGenerationContext ?? throw ArgumentNull(nameof(codeGenerationContext));
            _screenGuid = screenId;
            // The null checks above must run first, because this line reads
            // codeGenerationContext.StoreInfo and calls serviceFactory.
            _localVariableService =
                serviceFactory.GetService<ILocalVariableService>(codeGenerationContext.StoreInfo, screenId);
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

        /// <summary>
        /// An absent Value throws before any expression parsing is attempted.
        /// </summary>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue("Value", out BindingValue bindingValue))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value",
                    screenOutput);
            }

            // A null node means the binding text is not an indirect expression, and the direct
            // binding source path below is taken instead.
            var indirectExpressionScriptNode =
                await ExpressionHelper.GetIndirectExpressionScriptNodeAsync(bindingValue.BindingText)
                    .ConfigureAwait(false);
            if (indirectExpressionScriptNode != null)
            {
                var expressionGenerator = new ExpressionGenerator(bindingValue, _codeGenerationContext, _screenGuid,
                    _serviceFactory, screenOutput);
                var indirectExpressionInfo =
                    await expressionGenerator.GenerateScriptNodeInfoAsync(indirectExpressionScriptNode)
                        .ConfigureAwait(false);
                // TargetProperty is read with an "as" cast, so an entry that is not an
                // IList<string> is treated the same as a missing one.
                var targetProperty = indirectExpressionInfo["TargetProperty"] as IList<string>;
                var result = new ValueBlockActionItem
                {
                    ObjectType = indirectExpressionInfo["ObjectType"].ToString(),
                    ObjectName = indirectExpressionInfo["ObjectName"].ToString()

                };
                // When no target property is given, the item points at the object's Value
                // property; e.g. an empty list yields ["Value"].
                if (targetProperty == null || !targetProperty.Any())
                {
                    result.PropertyNames.Add("Value");
                }
                else
                {
                    result.PropertyNames.AddRange(targetProperty);
                }

                return result;
            }

            // Direct path: only the first binding source is used, and it must carry an ObjectId,
            // which is passed to the helper below.
            var bindingSources = bindingValue.BindingSources;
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

            string objectFullName = bindingSource.ObjectFullName;
            string propertyFullName = bindingSource.PropertyFullName;

            // Populates the local variable section of screenOutput for this source, using its
            // object id, names and the screen id. This happens before the item is built, so a
            // failure here means no item is returned.
            await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(screenOutput,
                    bindingSource.ObjectId.Value, objectFullName, propertyFullName, _localVariableService,
                    _codeGenerationContext, _screenGuid)
                .ConfigureAwait(false);

            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            // A null property path falls back to ["Value"]; otherwise the path is split on dots,
            // e.g. "Limits.High" gives ["Limits", "High"]. The object full name is kept whole.
            var propertiesName = propertyFullName == null ? new[] {"Value"} : propertyFullName.Split(new[] {'.'});
            var actionItem = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = objectFullName
            };
            actionItem.PropertyNames.AddRange(propertiesName);
            return actionItem;
        }
    }
}
