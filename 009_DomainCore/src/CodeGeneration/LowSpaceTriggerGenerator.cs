/*
 * Produces a "LowStorageTrigger" entry from the block's StorageType and FreeSpace. Other blocks
 * reference it through the shared helper under the event "LowSpace".
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    internal class LowSpaceTriggerGenerator : IScriptGenerator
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

            // StorageType is checked before FreeSpace, so a block that lacks both reports
            // StorageType.
            var getStorageTypeOption = scriptBlock.TryGetValue("StorageType", out string storageType);
            if (!getStorageTypeOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "StorageType", screenOutput);
            }

            // FreeSpace must be readable as an int and is emitted unchanged, with no unit
            // conversion.
            var getFreeSpaceOption = scriptBlock.TryGetValue("FreeSpace", out int freeSpace);
            if (!getFreeSpaceOption)
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "FreeSpace", screenOutput);
            }

            object triggerInfo = new
            {
                Scripts = scriptName,
                Type = "LowStorageTrigger",
                StorageType = storageType,
                FreeSpace = freeSpace
            };
            return Task.FromResult(triggerInfo);
        }

        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            // Argument validation and the reference shape come from CodeGeneratorHelper, which is
            // given this trigger's event name.
            return CodeGeneratorHelper.GetBlockActionInfoAsync(scriptBlock, scriptName, screenOutput, "LowSpace");
        }
    }
}
