/*
 * Builds a ValueBlockActionItem for a value block bound to an equipment property. The public
 * action method validates its arguments and hands off to a static helper. The helper takes the
 * first binding source of the block's Value and derives the object type from the block's script
 * type name. It then trims the object name to the part after its first dot and splits the property
 * path on dots. The script-info method returns null after its checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    class EquipmentValueGenerator : IScriptGenerator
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

            // Equipment values supply no script-level info, so a completed task holding null is
            // returned once the arguments pass.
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

            return GetActionInfoInternalAsync(scriptBlock, screenOutput);
        }

        /// <summary>
        /// Throws when Value is absent or has no binding sources; only the first source is read.
        /// </summary>
        private static Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            BindingValue value;
            if (!scriptBlock.TryGetValue("Value", out value))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Value",
                    screenOutput);
            }

            var bindingSources = value.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock,
                    screenOutput);
            }

            // The cast throws if the first source is not a BindingParticipant, and a null
            // PropertyFullName raises InvalidOperationException instead of a code-generation
            // exception.
            var bindingSource = (BindingParticipant)bindingSources.First();
            string propertyName = bindingSource.PropertyFullName;
            if (propertyName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            string objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            string objectName = bindingSource.ObjectFullName;
            // Only the first segment is dropped: "Area.Line.Pump" becomes "Line.Pump", and a name
            // without a dot is kept whole.
            int index = objectName.IndexOf('.');
            objectName = index == -1 ? objectName : objectName.Substring(index + 1);

            // Each dot-separated segment becomes one property name, e.g. "Status.Running" gives
            // ["Status", "Running"].
            var splittedPropertyNames = propertyName.Split(new []{'.'});
            var result = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = objectName
            };
            result.PropertyNames.AddRange(splittedPropertyNames);
            return Task.FromResult<object>(result);
        }
    }
}
