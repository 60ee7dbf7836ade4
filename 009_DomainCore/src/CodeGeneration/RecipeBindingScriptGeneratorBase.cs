/*
 * Shared base for recipe binding generators, where both directions map to a path under Recipes
 * plus the object name. Before the path is built, each call lets the subclass record object
 * information in the screen output through PopulateObjectInfo.
 */
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;

namespace Domain.Core.CodeGeneration
{
    internal abstract class RecipeBindingScriptGeneratorBase : BindingScriptGeneratorBase
    {
        /// <summary>
        /// Runs before the binding point is built and receives the property name, the recipe object
        /// name and the screen output it may add entries to.
        /// </summary>
        protected abstract void PopulateObjectInfo(string propertyFullName, string objectFullName, ScreenOutput screenOutput);

        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            PopulateObjectInfo(bindingContext.PropertyFullName, bindingContext.TargetObjectName, screenOutput);
            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "Recipes", bindingContext.TargetObjectName }, Property = GetProperties(bindingContext.PropertyFullName) });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            // Without a source, nothing is populated and an empty binding point is returned.
            if (source == default(BindingSource))
            {
                return Task.FromResult(new BindingPointItem());
            }
            PopulateObjectInfo(source.PropertyFullName, source.ObjectFullName, screenOutput);
            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "Recipes", source.ObjectFullName }, Property = GetProperties(source.PropertyFullName) });
        }
    }
}
