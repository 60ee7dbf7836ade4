/*
 * Turns a gesture script block into a DelayTrigger or HoldTrigger entry, or into a direct
 * reference to the gesture on the linked screen object. The gesture name comes from the block
 * property whose key is given at construction. GetScriptInfoAsync picks the start and end events
 * for each gesture and scales Delay by DelayConstant. Generating a trigger entry sets
 * _isScriptSectionRequired, which changes what later GetActionInfoAsync calls on the same instance
 * return, so the result depends on the order of calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using static Bellero.Shared.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Turns gesture blocks into delay or hold trigger entries, and into the reference that other
    /// blocks use to listen for the gesture.
    /// </summary>
    internal class GestureTriggerGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Key under which the gesture type is stored in the block. It is not null-checked.
        /// </summary>
        private readonly string _gesturePropertyName;
        private readonly IPropertyValueCache _propertyValueCache;
        private readonly Guid _screenId;
        /// <summary>
        /// Becomes true once a delay or hold trigger entry is produced and is never reset. After
        /// that, GetActionInfoAsync returns the "Scripts" reference for every block handled by this
        /// instance.
        /// </summary>
        private bool _isScriptSectionRequired;
        /// <summary>
        /// Multiplier applied to the block's Delay value. For example, a Delay of 5 is emitted as
        /// 500.
        /// </summary>
        private const int DelayConstant = 100;

        internal GestureTriggerGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, CodeGenerationContext codeGenerationContext, Guid screenId, string gesturePropertyName)
        {
            _scriptService = scriptService ?? throw ArgumentNull(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw ArgumentNull(nameof(scriptGeneratorFactory));
            _gesturePropertyName = gesturePropertyName;
            if (codeGenerationContext == null)
            {
                throw ArgumentNull(nameof(codeGenerationContext));
            }
            _propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            _screenId = screenId;
        }

        /// <summary>
        /// The checks run eagerly because the method is not async. A block without the gesture
        /// property throws here, before any lookup runs.
        /// </summary>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            var getGestureResult = scriptBlock.TryGetValue(_gesturePropertyName, out string gestureType);

            if (!getGestureResult)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, _gesturePropertyName, screenOutput);
            }

            return GetScriptInfoInternalAsync(scriptBlock, scriptName, screenOutput, gestureType);
        }

        /// <summary>
        /// Press, RightPress and MouseEnter pair with their opposite event as the end event, and
        /// the release or leave events pair the other way round. The hold gestures always run from
        /// the press event to the release event. Any other gesture returns null, which means no
        /// trigger entry.
        /// </summary>
        private async Task<object> GetScriptInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput, string gestureType)
        {
            switch (gestureType)
            {
                case "Press":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "Press", "Release", scriptName, screenOutput).ConfigureAwait(false);
                case "Release":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "Release", "Press", scriptName, screenOutput).ConfigureAwait(false);
                case "Hold":
                    return await GenerateHoldGestureTriggerAsync(scriptBlock, gestureType, "Press", "Release", scriptName, screenOutput).ConfigureAwait(false);
                case "RightPress":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "RightPress", "RightRelease", scriptName, screenOutput).ConfigureAwait(false);
                case "RightRelease":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "RightRelease", "RightPress", scriptName, screenOutput).ConfigureAwait(false);
                case "RightHold":
                    return await GenerateHoldGestureTriggerAsync(scriptBlock, gestureType, "RightPress", "RightRelease", scriptName, screenOutput).ConfigureAwait(false);
                case "MouseEnter":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "MouseEnter", "MouseLeave", scriptName, screenOutput).ConfigureAwait(false);
                case "MouseLeave":
                    return await GenerateDelayGestureTriggerAsync(scriptBlock, gestureType, "MouseLeave", "MouseEnter", scriptName, screenOutput).ConfigureAwait(false);
                default:
                    return null;
            }
        }

        [SuppressMessage("Style", "IDE0007:Use implicit type", Justification = "Reviewed.")]
        private async Task<object> GenerateDelayGestureTriggerAsync(ScriptBlock scriptBlock, string eventValue, string startEvent, string endEvent, string scriptName, ScreenOutput screenOutput)
        {
            // Both lookups finish before availability is checked, so a bad Source link throws even
            // when the method goes on to return null.
            var isDelayPropertyAvailable = await IsDelayPropertyAvailableAsync(scriptBlock).ConfigureAwait(false);
            var screenObjectValueInfo = await GetValueInfoFromScreenObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            // Without a Delay property there is no trigger entry, and the flag stays as it was, so
            // GetActionInfoAsync can still point straight at the screen object.
            if (!isDelayPropertyAvailable)
            {
                return null;
            }

            var delayPropertyValue = scriptBlock.TryGetValue("Delay", out int delay);
            if (!delayPropertyValue)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Delay", screenOutput);
            }
            // The flag is set only after Delay has been read, so a missing Delay value leaves it
            // unchanged.
            _isScriptSectionRequired = true;
            // Start and End share the same object array and differ only in event. For example,
            // Delay 3 on "Release" gives Delay 300, with Start "Release" and End "Press".
            return new
            {
                Scripts = scriptName,
                Type = "DelayTrigger",
                Value = eventValue,
                Delay = delay * DelayConstant,
                Start = new
                {
                    Object = screenObjectValueInfo,
                    Value = startEvent
                },
                End = new
                {
                    Object = screenObjectValueInfo,
                    Value = endEvent
                }
            };
        }

        /// <summary>
        /// Checks the Block-level property names for this block's subtype, unique id and screen.
        /// </summary>
        private async Task<bool> IsDelayPropertyAvailableAsync(PropertyObject scriptBlock)
        {
            var availablePropName = await _propertyValueCache.GetAvailablePropertyNamesAsync(ObjectType.Block, scriptBlock.SubType, scriptBlock.UniqueId, _screenId).ConfigureAwait(false);
            return availablePropName.Contains("Delay");
        }

        [SuppressMessage("Style", "IDE0007:Use implicit type", Justification = "Reviewed.")]
        private async Task<object> GenerateHoldGestureTriggerAsync(ScriptBlock scriptBlock, string eventValue, string startEvent, string endEvent, string scriptName, ScreenOutput screenOutput)
        {
            var screenObjectValueInfoTask = GetValueInfoFromScreenObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
            var screenObjectValueInfo = await screenObjectValueInfoTask;

            var isDelayPropertyAvailable = await IsDelayPropertyAvailableAsync(scriptBlock).ConfigureAwait(false);
            // HoldDelay is required in every case. The flag is set before the Delay check below,
            // so it stays true even if that check throws.
            var holdDelayPropertyValue = scriptBlock.TryGetValue("HoldDelay", out int holdDelay);
            if (!holdDelayPropertyValue)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "HoldDelay", screenOutput);
            }
            _isScriptSectionRequired = true;
            if (!isDelayPropertyAvailable)
            {
                return new
                {
                    Scripts = scriptName,
                    Type = "HoldTrigger",
                    Value = eventValue,
                    HoldDelay = holdDelay,
                    Start = new
                    {
                        Object = screenObjectValueInfo,
                        Value = startEvent
                    },
                    End = new
                    {
                        Object = screenObjectValueInfo,
                        Value = endEvent
                    }
                };
            }

            // Delay is read only when the subtype offers it, and a listed but missing value
            // throws.
            var delayPropertyValue = scriptBlock.TryGetValue("Delay", out int delay);
            if (!delayPropertyValue)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Delay", screenOutput);
            }

            return new
            {
                Scripts = scriptName,
                Type = "HoldTrigger",
                Value = eventValue,
                Delay = delay * DelayConstant,
                HoldDelay = holdDelay,
                Start = new
                {
                    Object = screenObjectValueInfo,
                    Value = startEvent
                },
                End = new
                {
                    Object = screenObjectValueInfo,
                    Value = endEvent
                }
            };
        }

        /// <summary>
        /// Resolves the block's "Source" link to an object path. It returns one element (the type)
        /// when the linked action info has no object name, and otherwise two elements (type, then
        /// name). An unset link, an unsupported type or a result that is not a ValueBlockActionItem
        /// throws.
        /// </summary>
        private async Task<object> GetValueInfoFromScreenObjectAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var screenObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Source").ConfigureAwait(false);

            if (screenObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("screenObject cannot be null", scriptBlock, screenOutput);
            }

            var screenObjectScriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(screenObject.ScriptTypeName);

            if (screenObjectScriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }
            var screenObjectActionInfoTask = await screenObjectScriptGenerator.GetActionInfoAsync(screenObject, scriptName, screenOutput).ConfigureAwait(false) as ValueBlockActionItem;

            if (screenObjectActionInfoTask == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObjectActionInfo is not of the expected type", scriptBlock, screenOutput);
            }

            if (screenObjectActionInfoTask.ObjectName == null)
            {
                return new[] { screenObjectActionInfoTask.ObjectType };
            }

            return new[] { screenObjectActionInfoTask.ObjectType, screenObjectActionInfoTask.ObjectName };
        }

        /// <summary>
        /// The gesture property is checked again here, so this method throws on its own for a block
        /// that lacks it.
        /// </summary>
        public async Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            var gestureOption = scriptBlock.TryGetValue(_gesturePropertyName, out string gestureType);
            if (!gestureOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, _gesturePropertyName, screenOutput);
            }

            // Once any delay or hold entry has been generated on this instance, the reference
            // points at the "Scripts" section under scriptName instead of at the screen object.
            if (_isScriptSectionRequired == true)
            {
                return new
                {
                    Object = new[] { "Scripts", scriptName },
                    Value = gestureType,
                    IsEnumerable = true
                };
            }

            // Otherwise the gesture is referenced directly on the linked screen object, which
            // resolves the Source link again.
            var screenObjectValueInfo = await GetValueInfoFromScreenObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);

            return new
            {
                Value = gestureType,
                Object = screenObjectValueInfo,
                IsEnumerable = true
            };
        }
    }
}
