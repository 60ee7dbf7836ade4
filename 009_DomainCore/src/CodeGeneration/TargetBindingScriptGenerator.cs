/*
 * Maps target configuration bindings to a path under TargetConfigurations. The first segment of
 * the property name selects the configuration, and the remaining segments form the property path.
 */
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;

namespace Domain.Core.CodeGeneration
{
    internal class TargetBindingScriptGenerator : BindingScriptGeneratorBase
    {
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var propertyFullName = bindingContext.PropertyFullName;
            // For example, "PLC1.Timeout.Value" gives configuration PLC1 and Property [Timeout,
            // Value]. With no dot, index is -1, so the configuration is null and Substring(0)
            // keeps the whole name as the path.
            var index = propertyFullName.IndexOf('.');
            var targetConfigurationName = index == -1 ? null : propertyFullName.Substring(0, index);
            propertyFullName = propertyFullName.Substring(index + 1);
            var items = propertyFullName.Split('.').ToList<object?>();
            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "TargetConfigurations", targetConfigurationName }, Property = items });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source == default(BindingSource))
            {
                return Task.FromResult(new BindingPointItem());
            }

            var properties = GetProperties(source.PropertyFullName);
            string? targetConfigurationName = null;
            // The first segment is taken as the configuration name only when there are at least
            // two segments; a single segment stays as the property and the configuration is null.
            // RemoveAt changes the list in place.
            if (properties != null && properties.Count > 1)
            {
                targetConfigurationName = properties[0]!.ToString();
                properties.RemoveAt(0);
            }

            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "TargetConfigurations", targetConfigurationName }, Property = properties });
        }
    }
}
