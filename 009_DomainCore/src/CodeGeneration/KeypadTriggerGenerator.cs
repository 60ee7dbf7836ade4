/*
 * Emits a bare "KeypadTrigger" script entry. Other blocks refer to it through the "Scripts"
 * section, with the block's KeypadVisibility value as the event.
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    public class KeypadTriggerGenerator : IScriptGenerator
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

            // No block properties are read for the script entry. Only the script name and type are
            // emitted.
            object triggerInfo = new
            {
                Scripts = scriptName,
                Type = "KeypadTrigger"
            };
            return Task.FromResult(triggerInfo);
        }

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

            // KeypadVisibility must be present as a string. Its text becomes the event value as
            // read, without checking.
            var getActionOptions = scriptBlock.TryGetValue("KeypadVisibility", out string keypadVisibility);
            if (!getActionOptions)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "KeypadVisibility", screenOutput);
            }
            object triggerInfo = new
            {
                Object = new[] { "Scripts", scriptName },
                Value = keypadVisibility
            };
            return Task.FromResult(triggerInfo);
        }
    }
}
