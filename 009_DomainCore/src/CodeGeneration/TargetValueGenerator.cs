using System;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

using Bellero.Shared.Extensions;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// A concrete implementation of <see cref="IScriptGenerator"/> that generates
    /// scripts for <see cref="ScriptBlock" />  objects based on <see cref="ValueBlock" />
    /// </summary>
    internal class TargetValueGenerator : IScriptGenerator
    {
        #region Public Methods

        /// <summary>
        /// This generator yields no script text of its own; only action info is produced, so this
        /// always completes with null after the argument checks.
        /// </summary>
        public Task<Object> GetScriptInfoAsync(ScriptBlock scriptBlock, String scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(nameof(screenOutput));
            }

            return Task.FromResult<Object>(null);
        }

        public Task<Object> GetActionInfoAsync(ScriptBlock scriptBlock, String scriptName, ScreenOutput screenOutput)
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

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the action item from the first binding source only; any further sources on the
        /// value are ignored here.
        /// </summary>
        private static Task<Object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyNames.Value, out BindingValue valueExpression))
            {
                // This exception is not supposed to happen, since the designer would invalidate the script already
                // If it happens, it's really a bug!
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, PropertyNames.Value, screenOutput);
            }

            var bindingSourceCollection = valueExpression.BindingSources;
            if (bindingSourceCollection == null || bindingSourceCollection.Count == 0)
            {
                // This exception is not supposed to happen, since the designer would invalidate the script already
                // If a value is bound to an device object, there must be at least one property are bound
                // If it happens, it's really a bug!
                throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock, screenOutput);
            }

            var propertyFullName = bindingSourceCollection.First().PropertyFullName;
            if (propertyFullName == null)
            {
                // This exception is not supposed to happen, since null check has been done already for bindingSourceCollection
                // If it happens, it's really a bug!
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            // The object type comes from the script block's own type name, not from the bound
            // property path.
            var objectType = CodeGeneratorHelper.GetLuaObjectTypeFromSourceObjectType(scriptBlock.ScriptTypeName);

            // The first segment before a dot is taken as the object name and the rest as the
            // property path. For "Channel1.Value.Max" the object name is "Channel1" and the
            // property names are "Value" and "Max". Without a dot, the object name is null and the
            // whole text becomes the single property name, since Substring(0) keeps it intact.
            var indexOfSeparator = propertyFullName.IndexOf('.');
            var objectName = indexOfSeparator == -1 ? null : propertyFullName.Substring(0, indexOfSeparator);
            propertyFullName = propertyFullName.Substring(indexOfSeparator + 1);
            var propertyNames = propertyFullName.Split('.');

            var valueBlockActionItem = new ValueBlockActionItem
            {
                ObjectType = objectType,
                ObjectName = objectName,
            };
            // To support dynamic properties accessing, e.g. Channel1.Value[55]
            valueBlockActionItem.PropertyNames.AddRange(propertyNames);

            return Task.FromResult<Object>(valueBlockActionItem);
        }
        #endregion Private Methods
    }
}
