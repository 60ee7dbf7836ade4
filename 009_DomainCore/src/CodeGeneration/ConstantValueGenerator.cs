/*
 * Turns a constant block into an action item for code generation. The script-info step yields
 * nothing. The action-info step reads the block's Value and DataType properties as strings and
 * wraps them in a ConstantValueItem. Both methods check their arguments first and return completed
 * tasks without awaiting anything.
 */
using System;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    class ConstantValueGenerator : IScriptGenerator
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

            // Constant blocks contribute no script-level info, so once the arguments pass, the
            // result is a completed task holding null.
            return Task.FromResult<object>(null);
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

            string value;
            // Value is read before DataType, so a block missing both reports Value as the missing
            // property.
            if (!scriptBlock.TryGetValue("Value", out value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value", screenOutput);
            }

            string type;
            if (!scriptBlock.TryGetValue("DataType", out type))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "DataType", screenOutput);
            }
            // Both strings are passed through exactly as read; nothing here parses the value
            // against DataType.
            return Task.FromResult<object>(new ConstantValueItem()
            {
                Value = value,
                ConstantType = type
            });
        }
    }
}
