/*
 * Describes a trigger fired by user input. Script info carries the script name with type
 * "UserInputTrigger", and action info targets ["Scripts", name] with the event set to the block's
 * InputType value.
 */
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    public class UserInputTriggerGenerator : IScriptGenerator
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

            // Apart from the null checks, the block plays no part in the script info.
            object scriptInfo = new { Name = scriptName, Type = "UserInputTrigger" };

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

            // InputType is used verbatim as the event name. When it is absent, a code-generation
            // exception naming the property is raised instead of a default event.
            if (!scriptBlock.TryGetValue("InputType", out string inputType))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "InputType", screenOutput);
            }

            object actionInfo = new { Path = new[] { "Scripts", scriptName }, Event = inputType };
            return Task.FromResult(actionInfo);
        }
    }
}
