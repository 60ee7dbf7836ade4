/*
 * Describes a trigger fired by a screen's content status. Script info carries the script name with
 * type "ContentStatus", and action info targets ["Scripts", name] with the event set to the
 * block's Status value.
 */
using Domain.Core.Common;
using Domain.Core.Scripting;
using System;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    public class ScreenStatusTriggerGenerator : IScriptGenerator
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

            // The block is validated, but none of its properties are read for script info.
            object scriptInfo = new { Name = scriptName, Type = "ContentStatus" };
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

            // Status is copied verbatim as the event name. A block without it raises a
            // code-generation exception.
            if (!scriptBlock.TryGetValue("Status", out string status))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Status", screenOutput);
            }

            object actionInfo = new { Path = new[] { "Scripts", scriptName }, Event = status };
            return Task.FromResult(actionInfo);
        }
    }
}
