/*
 * Physical key triggers add no script entry. Other blocks reference them as a "PhysicalKey" object
 * named by the block's PhysicalKeyType, with the block's GestureType as the event.
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    internal class PhysicalKeyTriggerGenerator : IScriptGenerator
    {
        /// <summary>
        /// No arguments are checked here, and the result is always null.
        /// </summary>
        public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            return Task.FromResult<object>(null);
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

            // GestureType is read before PhysicalKeyType, so a block that lacks both reports
            // GestureType.
            var gestureOption = scriptBlock.TryGetValue("GestureType", out string gestureType);
            if (!gestureOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "GestureType", screenOutput);
            }

            var getPhysicalKeyType = scriptBlock.TryGetValue("PhysicalKeyType", out string physicalKeyType);
            if (!getPhysicalKeyType)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "PhysicalKeyType", screenOutput);
            }

            // The path is "PhysicalKey" followed by the key type, and both strings are used as
            // read.
            object triggerInfo = new
            {
                Object = new[] { "PhysicalKey", physicalKeyType },
                Value = gestureType
            };
            return Task.FromResult(triggerInfo);
        }
    }
}
