/*
 * Produces an "InactivityTrigger" script entry whose Timeout is the block's Duration. Other blocks
 * listen for it through the shared helper under the event "Timeout".
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    internal class InactivityTriggerGenerator : IScriptGenerator
    {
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

            // Duration must be readable as an int. Otherwise the missing-property exception is
            // thrown, with no default.
            var durationProperty = scriptBlock.TryGetValue("Duration", out int duration);

            if (!durationProperty)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Duration", screenOutput);
            }

            // Duration is copied to Timeout unchanged, with no unit conversion.
            object triggerInfo = new
            {
                Scripts = scriptName,
                Type = "InactivityTrigger",
                Timeout = duration
            };
            return Task.FromResult(triggerInfo);
        }

        /// <summary>
        /// Argument checks and the reference shape are left to CodeGeneratorHelper, which receives
        /// only the event name.
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            return CodeGeneratorHelper.GetBlockActionInfoAsync(scriptBlock, scriptName, screenOutput, "Timeout");
        }
    }
}
