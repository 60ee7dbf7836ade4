/*
 * Builds the trigger description for an alarm occurrence block: a fixed database-update trigger on
 * the alarm view, plus a list of criteria read from the block's properties. The public entry
 * checks its arguments and then hands off to async helpers that assemble the criteria. Optional
 * properties are read only when the property value cache lists them as available for this block on
 * this screen. A property that is listed but cannot be read raises a missing-property code
 * generation exception.
 */
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Created by ScriptGeneratorFactory for the "AlarmOccurrence" key; holds no state beyond the
    /// cache and the screen id, so each instance can serve any number of blocks.
    /// </summary>
    internal class AlarmOccurrenceTriggerGenerator : IScriptGenerator
    {
        /// <summary>
        /// Queried for each optional property check; no result is kept between calls.
        /// </summary>
        private readonly IPropertyValueCache _propertyValueCache;
        private readonly System.Guid _screenId;

        /// <summary>
        /// Throws if the context is null or carries no PropertyValueCache, so a bad context fails
        /// when the factory builds the generator rather than during generation.
        /// </summary>
        internal AlarmOccurrenceTriggerGenerator(CodeGenerationContext codeGenerationContext, System.Guid screenId)
        {
            if (codeGenerationContext == null)
            {
                throw Exceptions.ArgumentNull(nameof(codeGenerationContext));
            }

            _propertyValueCache = (codeGenerationContext.PropertyValueCache) ?? throw Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            _screenId = screenId;
        }

        /// <summary>
        /// This method is not async, so null arguments throw straight to the caller instead of
        /// being stored in the returned task; scriptName is passed on unchecked.
        /// </summary>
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
            // Only AlarmOccurrenceCriteria depends on the block; Type, Event and Criteria are the
            // same for every alarm occurrence trigger.
            return new
            {
                Name = scriptName,
                Type = "DatabaseTrigger",
                Event = "DatabaseUpdated",
                Criteria = new
                {
                    MetaType = "Alarm",
                    TypeReference = "AlarmView",
                    StoreRef = "View"
                },
                AlarmOccurrenceCriteria = await GetAlarmCriteriaAsync(scriptBlock, screenOutput).ConfigureAwait(false)
            };
        }

        /// <summary>
        /// Criteria come in a fixed order: optional group filter, optional severity filter, then
        /// Status. For example AlarmSourceType "Pumps", Operator "&gt;=" and Severity 3 give [Group
        /// Name EQ Pumps, Alarm Severity GTE 3, Status EQ Active].
        /// </summary>
        private async Task<object> GetAlarmCriteriaAsync(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            string alarmSourceType;
            // AlarmSourceType may be stored as a plain string or as a binding; for a binding, the
            // first source's ObjectFullName is the group name, and First() throws if the binding
            // has no sources.
            if (scriptBlock.TryGetValue("AlarmSourceType", out alarmSourceType) == false)
            {
                BindingValue bindingValue;
                if (scriptBlock.TryGetValue("AlarmSourceType", out bindingValue) == false)
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AlarmSourceType", screenOutput);
                }
                alarmSourceType = bindingValue.BindingSources.First().ObjectFullName;
            }

            var alarmOccurrenceCriteria = new List<object>();

            // Only the exact ordinal text "All" drops the group filter; "all" or any other value
            // is used as a group name.
            if (alarmSourceType.Equals("All", StringComparison.Ordinal) == false)
            {
                alarmOccurrenceCriteria.Add(new
                {
                    Field = "Group Name",
                    Condition = "EQ",
                    Value = alarmSourceType
                });
            }

            // When the cache does not list Operator, no severity filter is built and Severity is
            // never read.
            if (await IsPropertyAvailableAsync(scriptBlock, "Operator").ConfigureAwait(false))
            {
                string alarmOperator;
                if (scriptBlock.TryGetValue("Operator", out alarmOperator) == false)
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Operator", screenOutput);
                }
                // Any operator other than "==", ">=" or "<=" maps to "Any", which suppresses the
                // severity criterion below.
                var condition = GetConditionLuaOperator(alarmOperator);

                // The availability check runs before the "Any" test, so Severity is looked up in
                // the cache even when the condition will discard it.
                if (await IsPropertyAvailableAsync(scriptBlock, "Severity").ConfigureAwait(false) && condition != "Any")
                {
                    int severity;
                    if (scriptBlock.TryGetValue("Severity", out severity) == false)
                    {
                        throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Severity", screenOutput);
                    }
                    alarmOccurrenceCriteria.Add(new
                    {
                        Field = "Alarm Severity",
                        Condition = condition,
                        Value = severity
                    });
                }
            }

            // Appended in every case, so the returned list is never empty and always ends with the
            // active-status filter.
            alarmOccurrenceCriteria.Add(new
            {
                Field = "Status",
                Condition = "EQ",
                Value = "Active"
            });

            return alarmOccurrenceCriteria;
        }

        /// <summary>
        /// Fetches the block's available property names for its subtype and unique id on this
        /// screen and tests for an exact match; each call is a fresh cache query.
        /// </summary>
        private async Task<bool> IsPropertyAvailableAsync(PropertyObject scriptBlock, string propertyName)
        {
            return (await _propertyValueCache.GetAvailablePropertyNamesAsync(ObjectType.Block,
                                scriptBlock.SubType,
                                scriptBlock.UniqueId,
                                _screenId).ConfigureAwait(false)).ToList().Contains(propertyName);
        }

        /// <summary>
        /// Example: "&lt;=" gives "LTE"; "&gt;" or null fall through to "Any".
        /// </summary>
        private static string GetConditionLuaOperator(string alarmOperator)
        {
            switch (alarmOperator)
            {
                case "==": return "EQ";
                case ">=": return "GTE";
                case "<=": return "LTE";
                default:
                    return "Any";
            }
        }

        /// <summary>
        /// Uses the same "DatabaseUpdated" event name as the script info, so the action entry lines
        /// up with the generated trigger.
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            return CodeGeneratorHelper.GetBlockActionInfoAsync(scriptBlock, scriptName, screenOutput, "DatabaseUpdated");
        }
    }
}
