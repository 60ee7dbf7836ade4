/*
 * Maps a logging-group binding target to a path under the single Logging object, with the target
 * object's name replacing the first segment of the property name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class LoggingGroupBindingScriptGenerator : BindingScriptGeneratorBase
    {
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            if (bindingContext == null) throw CodeGenerationExceptionHelper.CreateException("Argument bindingContext cannot be null", screenOutput);

            var propertyFullName = bindingContext.PropertyFullName;
            // For example, target "Group1" with property "Tags.Value" gives "Group1.Value", so
            // Property is [Group1, Value]. A name without a dot is kept whole and prefixed, so
            // "Tags" becomes [Group1, Tags].
            var index = propertyFullName.IndexOf('.');
            propertyFullName = index == -1? propertyFullName: propertyFullName.Substring(index + 1);
            propertyFullName = bindingContext.TargetObjectName + '.' + propertyFullName;
            var items = propertyFullName.Split('.');
            return Task.FromResult(new BindingPointItem { Object = new List<string> { "Logging" }, Property = items.ToList<object?>() });
        }
    }
}
