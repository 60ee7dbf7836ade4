/*
 * Describes a trigger fired by a runtime application event. The script info names the script with
 * type "RuntimeApp", and the action info points at the script under ["Scripts", name] with the
 * event taken from the block.
 */
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class RuntimeApplicationTriggerGenerator : IScriptGenerator
    {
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

            // Only the script name is used here; the block is validated but not read.
            object scriptInfo = new { Name = scriptName, Type = "RuntimeApp" };
            return Task.FromResult(scriptInfo);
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

            // The event name is the block's RuntimeAction string, passed through unchanged. A
            // missing property raises a code-generation exception instead of falling back to a
            // default.
            if (!scriptBlock.TryGetValue("RuntimeAction", out string runtimeAction))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "RuntimeAction", screenOutput);
            }

            object actionInfo = new { Path = new[] { "Scripts", scriptName }, Event = runtimeAction };
            return Task.FromResult(actionInfo);
        }
    }
}
