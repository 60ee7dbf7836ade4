/*
 * Turns an array-operation script block into action data for the generated screen.
 * GetScriptInfoAsync returns a fixed script type and handle without reading the block.
 * GetActionInfoAsync checks its arguments, then GetActionInfoInternalAsync reads the operator,
 * resolves the attached Target and Input blocks through CodeGeneratorHelper and the shared
 * generator factory, and reads the All flag. It also reads Count, but only when the property cache
 * lists Count for this element on this screen. GetArrayOperationInfo then packs these values into
 * one anonymous object.
 */
namespace Domain.Core.CodeGeneration
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.Scripting;
    using Domain.Core.ValidationSystem;
    using Bellero.Shared;

    /// <summary>
    /// Array genrator to genrate the scripts for AddToArray, ArrayLength, isEmpty, isNotEmpty and RemoveFromArray.
    /// </summary>
    class ArrayOperationGenerator : IScriptGenerator
    {
        /// <summary>
        /// Passed to CodeGeneratorHelper so attached Target and Input blocks can be read and
        /// generated.
        /// </summary>
        private readonly IScriptService _scriptService;
        /// <summary>
        /// Shared factory handed to the helper when attached blocks are resolved.
        /// </summary>
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Taken from the construction context; asked which property names an element exposes
        /// before Count is read.
        /// </summary>
        private readonly IPropertyValueCache _propertyValueCache;
        /// <summary>
        /// Screen whose property cache entries are queried in IsCountPropertyAvailableAsync.
        /// </summary>
        private readonly Guid _screenId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayOperationGenerator"/> class.
        /// </summary>
        /// <param name="scriptService">Script service instance.</param>
        /// <param name="scriptGeneratorFactory">ScriptGeneratorFactory instance.</param>
        /// <param name="codeGenerationContext">CodeGenerationContext instance.</param>
        /// <param name="screenId">ScreenId.</param>
        public ArrayOperationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, CodeGenerationContext codeGenerationContext, Guid screenId)
        {
            // Each dependency is checked at construction, so later calls never meet a null service
            // or factory.
            this._scriptService = scriptService ?? throw Exceptions.ArgumentNull(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw Exceptions.ArgumentNull(nameof(scriptGeneratorFactory));
            // The context must be checked before its PropertyValueCache is read, otherwise a null
            // context would fail with a NullReferenceException instead of an argument error.
            if (codeGenerationContext == null)
            {
                throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            }

            // A context with no cache is rejected here rather than at the first Count lookup.
            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            // A Guid is a value type, so no null check applies; the value is used as given.
            this._screenId = screenId;
        }

        /// <summary>
        /// Gets Script Info Asynchronously for Array Operations.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // scriptName is not checked here; only the block and the output are required.
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // The result depends on nothing in the block, so every array block gets the same
            // script type and handle.
            return Task.FromResult<object>(new { ScriptType = ActionSchemaConstants.ScriptType.ArrayVariableAction, ScriptHandle = ScriptSchemaConstants.Properties.ArrayVariableAction });
        }

        /// <summary>
        /// Gets Action Info Asynchronously for Array Operations.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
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

            // This method is not async, so the argument checks above throw straight to the caller
            // instead of being stored in the returned task.
            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Gets Action Info Asynchronously for Array Operations.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <param name="scriptName">ScriptName instance.</param>
        /// <param name="screenOutput">ScreenOutput instance.</param>
        /// <returns>Task.</returns>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The operator is required; a block without it fails before any attached block is
            // resolved.
            if (!scriptBlock.TryGetValue(ScriptSchemaConstants.Logic.Operator, out string logicOperator))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.Logic.Operator, screenOutput);
            }

            var arrayOperatorName = CodeGeneratorHelper.GetOperatorName(logicOperator);
            // Target resolution runs before Input, so any errors from the target surface first.
            var targetObjectActionInfo = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Target, screenOutput).ConfigureAwait(false);
            var targetObject = targetObjectActionInfo as ValueBlockActionItem;
            // The as cast yields null for both a null result and any other type, so both cases
            // throw here.
            if (targetObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("targetObjectActionInfo is not of the expected type ValueBlockActionItem", scriptBlock, screenOutput);
            }

            // Unlike Target, the Input result is not type-checked; it is passed as is to
            // GetValueInfoForAttachedBlock.
            var valueObject = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, ScriptSchemaConstants.Properties.Input, screenOutput).ConfigureAwait(false);
            var valueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(valueObject);

            // All must be present as a boolean on every array block, whatever the operator.
            if (!scriptBlock.TryGetValue(ScriptSchemaConstants.ArrayProperty.All, out bool allElements))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.ArrayProperty.All, screenOutput);
            }

            bool isCountAvailable = await IsCountPropertyAvailableAsync(scriptBlock).ConfigureAwait(false);
            // Count defaults to 0 and keeps that value when the element has no Count property.
            var numberOfElements = (long)0;
            // Count is required only when the cache lists it. For example, if the cache lists
            // Count but the block has no value, this throws; if the cache does not list it, the
            // output carries Count = 0.
            if (isCountAvailable && !scriptBlock.TryGetValue(ScriptSchemaConstants.ArrayProperty.Count, out numberOfElements))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, ScriptSchemaConstants.ArrayProperty.Count, screenOutput);
            }

            // The operator name, target, input, All flag and count all go out together in one
            // payload.
            return GetArrayOperationInfo(targetObject, arrayOperatorName, valueInfo, allElements, numberOfElements);
        }

        /// <summary>
        /// Gets Count Available Async To check count availability.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock instance.</param>
        /// <returns>Boolean.</returns>
        private async Task<bool> IsCountPropertyAvailableAsync(PropertyObject scriptBlock)
        {
            // The lookup is keyed by the Element object type, the block's SubType and UniqueId,
            // and the screen given at construction.
            var availableProperties = await _propertyValueCache.GetAvailablePropertyNamesAsync(Domain.Core.Common.ObjectType.Element, scriptBlock.SubType, scriptBlock.UniqueId, _screenId).ConfigureAwait(false);

            // LINQ Contains on the returned names; the match is exact on the Count constant.
            return availableProperties.Contains(ScriptSchemaConstants.ArrayProperty.Count);
        }

        /// <summary>
        /// Gets Array Operation Info.
        /// </summary>
        /// <param name="targetValueActionItem">targetValueActionItem instance.</param>
        /// <param name="operatorName">operatorName instance.</param>
        /// <param name="valueInfo">ValueInfo instance.</param>
        /// <param name="isAllElements">IsAllElements instance.</param>
        /// <param name="numberOfElements">Number Of Elements instance.</param>
        /// <returns>Object type, object.</returns>
        private static object GetArrayOperationInfo(ValueBlockActionItem targetValueActionItem, string operatorName, object valueInfo, bool isAllElements, long numberOfElements)
        {
            // Type is a two-entry array: the scripts object type followed by the array-action
            // script type. Value holds the operator, target info, All, Count and input, and
            // ActionHandle is fixed to the array property.
            return new { Type = new string[] { ActionSchemaConstants.ObjectType.Scripts, ActionSchemaConstants.ScriptType.ArrayVariableAction }, Value = new { Operator = operatorName, Target = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem), All = isAllElements, Count = numberOfElements, Input = valueInfo }, ActionHandle = ScriptSchemaConstants.Properties.Array };
        }
    }
}
