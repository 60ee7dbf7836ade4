/*
 * Builds the trigger description for an alarm status change block: the same database-update
 * trigger on the alarm view as alarm occurrences, filtered by one variable's id and optionally by
 * status and alarm type. The variable comes from the block's connected "Variable" script object.
 * The factory resolves a generator for it, and that generator's action info must be a
 * ValueBlockActionItem whose ObjectId becomes the filter value. Any break in that chain raises a
 * code generation exception that names the script.
 */
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Created by ScriptGeneratorFactory for "AlarmStatusChange", which passes itself in so this
    /// generator can resolve the generator for the referenced variable block.
    /// </summary>
    internal class AlarmStatusChangeTriggerGenerator : IScriptGenerator
    {
        /// <summary>
        /// Used to read the block connected through the "Variable" property.
        /// </summary>
        private readonly IScriptService _scriptService;
        /// <summary>
        /// Used to look up the generator that matches the variable block's ScriptTypeName.
        /// </summary>
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;

        internal AlarmStatusChangeTriggerGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory)
        {
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
        }

        /// <summary>
        /// Not async, so null arguments throw synchronously rather than through the task.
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
                AlarmOccurrenceCriteria = await GetAlarmCriteriaAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false)
            };
        }

        /// <summary>
        /// Steps run in order and each can fail: resolve the variable block, pick its generator,
        /// get its action info, then read Status and, when needed, AlarmType.
        /// </summary>
        private async Task<object> GetAlarmCriteriaAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // A missing connection yields null here and is reported with the script name.
            var variableObject = await _scriptService.GetScriptObjectPropertyValueAsync(scriptBlock, "Variable")
                                    .ConfigureAwait(false);
            if (variableObject == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("variableObject cannot be null. ScriptName: " + scriptName, scriptBlock, screenOutput);
            }

            // For example a variable block whose ScriptTypeName is "Variable" gets a
            // VariableValueGenerator; an unknown type name gives null from the factory.
            var sourceScriptGenerator = _scriptGeneratorFactory.GetScriptGenerator(variableObject.ScriptTypeName);
            if (sourceScriptGenerator == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptObjectType not supported. ScriptName: " + scriptName, scriptBlock, screenOutput);
            }

            // The variable's action info is requested under this trigger's scriptName; the "as"
            // cast turns any other result type into null, which is reported below.
            var sourceObjectActionInfo = await sourceScriptGenerator.GetActionInfoAsync(variableObject, scriptName, screenOutput)
                                            .ConfigureAwait(false) as ValueBlockActionItem;
            if (sourceObjectActionInfo == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("sourceObjectActionInfo is not of the expected type ValueBlockActionItem. ScriptName: " + scriptName, scriptBlock, screenOutput);
            }
            var alarmOccurrenceCriteria = new List<object>();

            // The VariableID criterion is always first, so the filter is tied to one variable
            // whatever the status.
            alarmOccurrenceCriteria.Add(new
            {
                Field = "VariableID",
                Condition = "EQ",
                Value = sourceObjectActionInfo.ObjectId.ToString(CultureInfo.CurrentCulture)
            });

            string status;
            // Status must be readable even when its value is "Any".
            if (scriptBlock.TryGetValue("Status", out status) == false)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Status", screenOutput);
            }
            // "Any" leaves only the VariableID criterion. For example Status "Active" with
            // AlarmType null gives [VariableID EQ id, Status EQ Active, Type EQ HiHi].
            if (status != "Any")
            {
                alarmOccurrenceCriteria.Add(new
                {
                    Field = "Status",
                    Condition = "EQ",
                    Value = status
                });

                string alarmType;
                // AlarmType is read only when a status filter is built, so a block with Status
                // "Any" needs no AlarmType.
                if (scriptBlock.TryGetValue("AlarmType", out alarmType) == false)
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "AlarmType", screenOutput);
                }
                // The read can succeed with a null value; that case falls back to "HiHi".
                var type = alarmType ?? "HiHi";

                alarmOccurrenceCriteria.Add(new
                {
                    Field = "Type",
                    Condition = "EQ",
                    Value = type
                });
            }

            return alarmOccurrenceCriteria;
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            return CodeGeneratorHelper.GetBlockActionInfoAsync(scriptBlock, scriptName, screenOutput, "DatabaseUpdated");
        }
    }
}
