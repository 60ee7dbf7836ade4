/*
 * Builds the "ConditionTrigger" entry for a script block that fires when a linked value changes.
 * The block's "Source" link is resolved through the generator that the factory returns for its
 * script type, and must yield a ValueBlockActionItem. The condition part is built from the right
 * and left comparison operators, each paired with its linked object, plus HoldDelay and Deadband
 * when the trigger's subtype offers them. GetActionInfoAsync lets other blocks refer to this
 * trigger by its script name without reading the block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Turns a condition trigger block into the script entry and into the reference that other
    /// blocks use to listen for it.
    /// </summary>
    internal class ConditionTriggerGenerator : IScriptGenerator
    {
        private readonly IScriptService _scriptService;
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Answers which property names the trigger's subtype exposes; this decides whether
        /// HoldDelay and Deadband must be present.
        /// </summary>
        private readonly IPropertyValueCache _propertyValueCache;
        /// <summary>
        /// Scopes every property-name lookup to one screen.
        /// </summary>
        private readonly Guid _screenId;

        /// <summary>
        /// Any missing dependency throws. The context is checked before its PropertyValueCache is
        /// read, so a null context reports its own argument name instead of failing on member
        /// access.
        /// </summary>
        internal ConditionTriggerGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, CodeGenerationContext codeGenerationContext, Guid screenId)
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

        /// <summary>
        /// The method is not async, so the null checks throw at the call and not when the returned
        /// task is awaited. scriptName is passed on unchecked.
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

            return GetScriptInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        private async Task<object> GetScriptInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var valueInfoTask = GetValueInfoFromSourceObjectAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
            var valueInfo = await valueInfoTask;
            // Any other action-info shape, including null, throws, because ObjectType, ObjectName
            // and PropertyNames are read from it below.
            if (!(valueInfo is ValueBlockActionItem sourceValueActionItem))
            {
                throw CodeGenerationExceptionHelper.CreateException($"{nameof(valueInfo)} is not of the expected type", scriptBlock, screenOutput);
            }

            // With no object name, the Object array holds only the object type; otherwise it holds
            // the type followed by the name. Both branches build the same condition and differ
            // only in this array.
            if (sourceValueActionItem.ObjectName == null)
            {
                var conditionTriggerTask = await GetConditionTriggerAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
                return new
                {
                    Scripts = scriptName,
                    Type = "ConditionTrigger",
                    Value = "ValueChanged",
                    Condition = conditionTriggerTask,
                    Object = new[] { sourceValueActionItem.ObjectType },
                    Properties = sourceValueActionItem.PropertyNames
                };
            }

            var deadbandTask = await GetConditionTriggerAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
            return new
            {
                Scripts = scriptName,
                Type = "ConditionTrigger",
                Value = "ValueChanged",
                Condition = deadbandTask,
                Object = new[] { sourceValueActionItem.ObjectType, sourceValueActionItem.ObjectName },
                Properties = sourceValueActionItem.PropertyNames
            };
        }

        /// <summary>
        /// Returns a dictionary with Type "Conditions" and a list of operator and source pairs. For
        /// example, right "&gt;=" with a RightObject and left "&lt;" with a LeftObject give [GTE
        /// with the right source, GT with the left source], in that order.
        /// </summary>
        private async Task<object> GetConditionTriggerAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var condition = new Dictionary<string, object>() { { "Type", "Conditions" } };
            var rightComparisionResultNumber = false;
            var conditionsList = new List<object>();

            var rightOperatorTask = scriptBlock.TryGetValue("RightOperator", out string rightOperator);
            // The right side is read first. An absent or empty RightOperator adds no entry and
            // does not block the left side.
            if (rightOperatorTask && !string.IsNullOrEmpty(rightOperator))
            {
                // An unknown operator throws before the right object is resolved.
                var conditionLuaOperatorRight = GetRightConditionLuaOperator(rightOperator);

                var rightObjectValueInfo = await GetSourceObjectAsync(scriptBlock, scriptName, "RightObject", screenOutput).ConfigureAwait(false);
                // If the right operator is exactly "==" (the comparison ignores case), the left
                // side is skipped, so an equality condition has at most one entry.
                rightComparisionResultNumber = rightOperator.Equals("==", StringComparison.OrdinalIgnoreCase);
                // An unset RightObject adds no entry, but a "==" right operator still suppresses
                // the left side.
                if (rightObjectValueInfo != null)
                {
                    conditionsList.Add(new
                    {
                        Operator = conditionLuaOperatorRight,
                        ConditionSource = rightObjectValueInfo
                    });
                }
            }

            if (!rightComparisionResultNumber && scriptBlock.TryGetValue("LeftOperator", out string leftOperator) && !string.IsNullOrEmpty(leftOperator))
            {
                // The left table reverses the direction of the ordering operators compared with
                // the right table: "<" gives GT and ">=" gives LTE, while "==" and "!=" map the
                // same.
                var conditionLuaOperatorRight = GetLeftConditionLuaOperator(leftOperator);

                var leftObjectValueInfo = await GetSourceObjectAsync(scriptBlock, scriptName, "LeftObject", screenOutput).ConfigureAwait(false);
                if (leftObjectValueInfo != null)
                {
                    conditionsList.Add(new
                    {
                        Operator = conditionLuaOperatorRight,
                        ConditionSource = leftObjectValueInfo
                    });
                }
            }

            // Conditions is always added, even when the list is empty because neither side
            // produced an entry.
            condition.Add("Conditions", conditionsList);

            //Add Hold Delay and Deadband for RangeCondition preview
            var availablePropName = await _propertyValueCache.GetAvailablePropertyNamesAsync(ObjectType.Trigger, scriptBlock.SubType, scriptBlock.UniqueId, _screenId).ConfigureAwait(false);
            // HoldDelay is required only when the subtype lists it. Listed but unreadable as an
            // int, it throws.
            if (availablePropName.Contains("HoldDelay"))
            {
                var getHoldDelayValue = scriptBlock.TryGetValue("HoldDelay", out int holdDelay);

                if (!getHoldDelayValue)
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "HoldDelay", screenOutput);
                }
                condition.Add("HoldDelay", holdDelay);
            }
            
            // Subtypes without Deadband return the condition without it.
            if (!availablePropName.Contains("Deadband"))
            {
                return condition;
            }

            var deadbandValue = scriptBlock.TryGetValue("Deadband", out int deadband);

            if (!deadbandValue)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Deadband", screenOutput);
            }
            condition.Add("Deadband", deadband);

            return condition;
        }

        /// <summary>
        /// Returns null when the named link is unset. Throws when no generator handles the linked
        /// object's type. Otherwise the linked generator's action info is reduced through
        /// GetValueInfoForAttachedBlock.
        /// </summary>
        private async Task<object> GetSourceObjectAsync(ScriptBlock scriptBlock, string scriptName, string sourcePropertyName, ScreenOutput screenOutput)
        {
            var sourceObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, sourcePropertyName).ConfigureAwait(false);

            if (sourceObject == null)
            {
                return null;
            }

            var sourceObjectScriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(sourceObject.ScriptTypeName);

            if (sourceObjectScriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }
            var sourceObjectActionInfo = await sourceObjectScriptGenerator.GetActionInfoAsync(sourceObject, scriptName, screenOutput).ConfigureAwait(false);
            var blockActionInfoResult = CodeGeneratorHelper.GetValueInfoForAttachedBlock(sourceObjectActionInfo);

            return blockActionInfoResult;
        }

        /// <summary>
        /// Converts a right-side comparison symbol to its operator code. The match is exact, so any
        /// other text, including other casing or spacing, throws.
        /// </summary>
        private static string GetRightConditionLuaOperator(string rightOperator)
        {
            switch (rightOperator)
            {
                case "==":
                    return "EQ";
                case "!=":
                    return "NEQ";
                case ">":
                    return "GT";
                case "<":
                    return "LT";
                case ">=":
                    return "GTE";
                case "<=":
                    return "LTE";
                default:
                    throw new InvalidOperationException("Not a valid operator");
            }
        }

        /// <summary>
        /// Mirror of the right-side table, with the ordering operators flipped, for an object
        /// written to the left of the operator.
        /// </summary>
        private static string GetLeftConditionLuaOperator(string leftOperator)
        {
            switch (leftOperator)
            {
                case "==":
                    return "EQ";
                case "!=":
                    return "NEQ";
                case "<":
                    return "GT";
                case ">":
                    return "LT";
                case "<=":
                    return "GTE";
                case ">=":
                    return "LTE";
                default:
                    throw new InvalidOperationException("Not a valid operator");
            }
        }

        /// <summary>
        /// Unlike GetSourceObjectAsync, a missing Source is an error here, and the raw action info
        /// is returned so that the caller can check its type.
        /// </summary>
        private async Task<object> GetValueInfoFromSourceObjectAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            var sourceObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Source").ConfigureAwait(false);

            if (sourceObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObject cannot be null", scriptBlock, screenOutput);
            }
            var sourceObjectScriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(sourceObject.ScriptTypeName);

            if (sourceObjectScriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported", scriptBlock, screenOutput);
            }

            return await sourceObjectScriptGenerator.GetActionInfoAsync(sourceObject, scriptName, screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Other blocks reach this trigger through the "Scripts" section under its script name,
        /// with event "ValueChanged". The block's contents are not read.
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            object actionInfo = new
            {
                Object = new[] { "Scripts", scriptName },
                Value = "ValueChanged",
            };
            return Task.FromResult(actionInfo);
        }
    }
}
