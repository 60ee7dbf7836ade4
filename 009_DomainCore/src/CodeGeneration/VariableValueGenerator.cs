/*
 * Resolves a value script block bound to a variable into a ValueBlockActionItem naming the object
 * type, object and property path it reads. GetActionInfoAsync checks its arguments and takes one
 * of two routes. An indirect binding expression is parsed to a script node and handed to
 * ExpressionGenerator, whose result supplies type, name and target property. Otherwise the first
 * binding source is used, and its object id is handed to a helper together with the screen output
 * and the property value cache to get a variable id. GetScriptInfoAsync yields null after the same
 * argument checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using Bellero.Shared.Extensions;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// A concrete implementation of <see cref="IScriptGenerator"/> that generates
    /// scripts for <see cref="ScriptBlock" />  objects based on <see cref="ValueBlock" />
    /// </summary>
    internal class VariableValueGenerator : IScriptGenerator
    {
        #region Fields

        private readonly CodeGenerationContext _codeGenerationContext;
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Stored only to hand on to ExpressionGenerator on the indirect-expression route.
        /// </summary>
        private readonly Guid _screenId;
        private readonly IPropertyValueCache _propertyValueCache;

        #endregion Fields

        #region Constructor

        public VariableValueGenerator(CodeGenerationContext codeGenerationContext,
            IServiceFactory serviceFactory,
            Guid screenId)

        {
            _codeGenerationContext = codeGenerationContext ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _screenId = screenId;
            // The cache is required up front because the binding-source route passes it to
            // PopulateVariableSectionAndGetVariableIdAsync.
            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
        }

        #endregion Constructor

        #region Public Methods

        public Task<Object> GetScriptInfoAsync(ScriptBlock scriptBlock, String scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Blocks of this kind contribute no script info of their own, so callers get null.
            return Task.FromResult<Object>(null);
        }

        public Task<Object> GetActionInfoAsync(ScriptBlock scriptBlock, String scriptName, ScreenOutput screenOutput)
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

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Both routes produce a ValueBlockActionItem, but only the binding-source route sets
        /// ObjectId.
        /// </summary>
        private async Task<Object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyNames.Value, out BindingValue variableValue))
            {
                // This exception is not supposed to happen, since the designer would invalidate the script already
                // If it happens, it's really a bug!
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, PropertyNames.Value, screenOutput);
            }

            // When no script node comes back, the binding-source route further below is taken
            // instead.
            var scriptNode = await ExpressionHelper.GetIndirectExpressionScriptNodeAsync(variableValue.BindingText).ConfigureAwait(false);

            if (scriptNode != null)
            {
                var expressionGenerator = new ExpressionGenerator(variableValue, _codeGenerationContext, _screenId, _serviceFactory, screenOutput);
                var generateScriptNodeInfoAsync = await expressionGenerator.GenerateScriptNodeInfoAsync(scriptNode).ConfigureAwait(false);
                // The as cast gives null when the entry is not a list of strings, which, like an
                // empty list, falls back to the single property PropertyNames.Value.
                var targetProperty = generateScriptNodeInfoAsync[VariableLuaPropertyNames.TargetProperty] as IList<string>;
                var valueBlockActionItems = new ValueBlockActionItem
                {
                    ObjectType = generateScriptNodeInfoAsync[VariableLuaPropertyNames.ObjectType].ToString(),
                    ObjectName = generateScriptNodeInfoAsync[VariableLuaPropertyNames.ObjectName].ToString()
                };

                if (targetProperty == null || !targetProperty.Any())
                {
                    valueBlockActionItems.PropertyNames.Add(PropertyNames.Value);
                }
                else
                {
                    valueBlockActionItems.PropertyNames.AddRange(targetProperty);
                }

                return valueBlockActionItems;
            }

            var bindingSourceCollection = variableValue.BindingSources;
            if (bindingSourceCollection == null || bindingSourceCollection.Count == 0)
            {
                // This exception is not supposed to happen, since the designer would invalidate the script already
                // If a value is bound to an variable bject, there must be at least one property are bound
                // If it happens, it's really a bug!
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            // Only the first binding source is used; further sources do not affect the result.
            var bindingSource = bindingSourceCollection.First();
            if (!bindingSource.ObjectId.HasValue)
            {
                // This exception is not supposed to happen.
                // If it happens, it's really a bug!
                throw CodeGenerationExceptionHelper.CreateException($"{nameof(BindingSource.ObjectId)} of BindingSource cannot be null in Code Generation", scriptBlock, screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            var propertyFullName = bindingSource.PropertyFullName;
            // The id returned here is stored on the item, which is why ObjectId had to be checked
            // for a value above.
            var variableId = await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync
                (screenOutput, _propertyValueCache, bindingSource.ObjectId.Value, objectFullName).ConfigureAwait(false);
            // The object type comes from the block's script type name, not from the bound
            // variable.
            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);

            // For example, a PropertyFullName of "Limits.Max" gives ["Limits", "Max"], while a
            // null one gives the single name PropertyNames.Value; ObjectName on this route is the
            // binding source's full object name.
            var propertyNames = propertyFullName == null ? new [] { PropertyNames.Value } : propertyFullName.Split('.');

            var valueBlockActionItem = new ValueBlockActionItem
            {
                ObjectType = objectType,
                ObjectName = objectFullName,
                ObjectId = variableId
            };
            // To support dynamic properties accessing, e.g. Channel1.Value[55]
            valueBlockActionItem.PropertyNames.AddRange(propertyNames);

            return valueBlockActionItem;
        }
        #endregion Private Methods
    }
}
