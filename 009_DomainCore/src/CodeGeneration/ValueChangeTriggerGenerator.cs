/*
 * Describes a trigger that fires when a bound value changes, optionally after a delay.
 * GetScriptInfoAsync asks the property value cache whether the block on this screen offers a Delay
 * property. If it does, it emits a DelayTrigger script whose source is the bound value; if not, it
 * returns null. That outcome is stored in an instance field, and GetActionInfoAsync then returns
 * either a pointer to that script or the source value's own path, so script info must be requested
 * first for the same block.
 */
using static Bellero.Shared.Exceptions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class ValueChangeTriggerGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        private readonly IPropertyValueCache _propertyValueCache;
        private readonly Guid _screenId;
        /// <summary>
        /// Multiplier applied to the block's Delay value: a Delay of 3 becomes 3000 in the script
        /// info.
        /// </summary>
        private const int DelayConstant = 1000;
        /// <summary>
        /// Set by each GetScriptInfoInternalAsync call and read by GetActionInfoAsync. It holds
        /// only the most recent block's outcome, so the two calls must be paired per block.
        /// </summary>
        private bool _isScriptSectionRequired;

        internal ValueChangeTriggerGenerator(
            IScriptService scriptService,
            ScriptGeneratorFactory scriptGeneratorFactory,
            CodeGenerationContext codeGenerationContext,
            Guid screenId)
        {
            _scriptService = scriptService ?? throw ArgumentNull(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw ArgumentNull(nameof(scriptGeneratorFactory));
            if (codeGenerationContext == null)
            {
                throw ArgumentNull(nameof(codeGenerationContext));
            }

            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            _screenId = screenId;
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

            return GetScriptInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        private async Task<object> GetScriptInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            object scriptInfo;
            _isScriptSectionRequired = await IsDelayPropertyAvailableAsync(scriptBlock).ConfigureAwait(false);

            // Without a Delay property no script section is produced, and the action info then
            // points directly at the source value.
            if (!_isScriptSectionRequired)
            {
                return null;
            }

            if (!scriptBlock.TryGetValue("Delay", out int delay))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Delay", screenOutput);
            }

            var sourceObjectInfo = await GetValueInfoFromSourceObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            scriptInfo = new { Name = scriptName, Type = "DelayTrigger", Event = "ValueChanged", Delay = delay * DelayConstant, Source = sourceObjectInfo };
            return scriptInfo;
        }

        private async Task<bool> IsDelayPropertyAvailableAsync(PropertySystem.PropertyObject scriptBlock)
        {
            // The lookup is keyed by the block's SubType and UniqueId plus the screen id fixed at
            // construction.
            var availablePropertyNames = await _propertyValueCache.GetAvailablePropertyNamesAsync(Common.ObjectType.Block, scriptBlock.SubType, scriptBlock.UniqueId, _screenId)
                .ConfigureAwait(false);

            return availablePropertyNames.Contains("Delay");
        }

        private async Task<object> GetValueInfoFromSourceObjectAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // The Source property resolves to another script block whose generator supplies the
            // value path. That generator must return a ValueBlockActionItem, as
            // AlarmValueGenerator does.
            var sourceObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Source").ConfigureAwait(false);

            if (sourceObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObject cannot be null", scriptBlock, screenOutput);
            }

            var sourceGenerator = _scriptGeneratorFactory.GetScriptGenerator(sourceObject.ScriptTypeName);
            if (sourceGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }

            // The outer script's name is passed on to the source generator, not a name belonging
            // to the source block.
            var sourceObjectActionInfo = await sourceGenerator.GetActionInfoAsync(sourceObject, scriptName, screenOutput).ConfigureAwait(false);
            if (!(sourceObjectActionInfo is ValueBlockActionItem actionItem))
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObjectActionInfo is not of the expected type", scriptBlock, screenOutput);
            }

            // A null object name gives a one-element path [type]; otherwise the path is [type,
            // name]. Both cases add the property names and the ValueChanged event.
            return actionItem.ObjectName == null
                ? new { Path = new[] { actionItem.ObjectType }, PropertyNames = actionItem.PropertyNames, Event = "ValueChanged" }
                : new { Path = new[] { actionItem.ObjectType, actionItem.ObjectName }, PropertyNames = actionItem.PropertyNames, Event = "ValueChanged" };
        }

        public async Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Because this method is async, null arguments surface as a faulted task rather than
            // an immediate throw.
            GetActionInfoAsyncCheck(scriptBlock, screenOutput);

            if (_isScriptSectionRequired)
            {
                object scriptInfo = new { Path = new[] { "Scripts", scriptName }, Event = "ValueChanged" };
                return scriptInfo;
            }

            return await GetValueInfoFromSourceObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
        }

        private static void GetActionInfoAsyncCheck(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }
        }
    }
}
