/*
 * Builds the action item for a value block bound to a logging source. After argument checks, the
 * action method passes to a static helper. The helper takes the first binding source of Value,
 * drops the first segment of its property path, prefixes the object full name and splits the
 * result on dots. ObjectName on the item stays null, so the whole path is carried in
 * PropertyNames. The script-info method returns null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    class LoggingValueGenerator : IScriptGenerator
    {
        public Task<object> GetScriptInfoAsync(Scripting.ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            // Logging values add no script-level info; null comes back once both arguments are
            // non-null.
            return Task.FromResult<object>(null);
        }

        public Task<object> GetActionInfoAsync(Scripting.ScriptBlock scriptBlock, string scriptName,
            ScreenOutput screenOutput)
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
        /// Throws when Value is missing or has no binding sources; any sources after the first are
        /// not read.
        /// </summary>
        private static Task<object> GetActionInfoInternalAsync(Scripting.ScriptBlock scriptBlock,
            ScreenOutput screenOutput)
        {
            PropertySystem.BindingValue value;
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
            // PropertyFullName raises InvalidOperationException.
            var bindingSource = (BindingSystem.BindingParticipant)bindingSources.First();
            string propertyName = bindingSource.PropertyFullName;
            if (propertyName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            // Trace: property "Log.Entry.Text" with object "Logger1" becomes "Entry.Text", then
            // "Logger1.Entry.Text", giving ["Logger1", "Entry", "Text"]. A path with no dot is
            // kept whole, and a dotted object name adds one entry per segment.
            int index = propertyName.IndexOf('.');
            propertyName = index == -1 ? propertyName : propertyName.Substring(index + 1);
            propertyName = bindingSource.ObjectFullName + '.' + propertyName;
            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);
            var splittedPropertyNames = propertyName.Split(new[] {'.'});
            // ObjectName is null because the object name already leads the property names.
            var result = new ValueBlockActionItem()
            {
                ObjectType = objectType,
                ObjectName = null
            };
            result.PropertyNames.AddRange(splittedPropertyNames);
            return Task.FromResult<object>(result);
        }
    }
}
