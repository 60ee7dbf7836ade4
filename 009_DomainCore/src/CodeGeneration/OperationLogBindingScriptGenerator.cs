/*
 * Maps operation log bindings to paths under the single OperationLog object, in both directions,
 * using only the first source for reads. The property path comes from the base class with one
 * rename: a final FolderName segment becomes OutputFolderName.
 */
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;

namespace Domain.Core.CodeGeneration
{
    internal class OperationLogBindingScriptGenerator : BindingScriptGeneratorBase
    {
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "OperationLog" }, Property = GetProperties(bindingContext.PropertyFullName) });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync( BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            // A binding with no source yields an empty binding point.
            if (source == default(BindingSource))
            {
                return Task.FromResult(new BindingPointItem());
            }
            return Task.FromResult(new BindingPointItem { Object = new System.Collections.Generic.List<string> { "OperationLog" }, Property = GetProperties(source.PropertyFullName) });
        }

        protected override System.Collections.Generic.IList<object?>? GetProperties(string propertyFullName)
        {
            var propsPath = base.GetProperties(propertyFullName);
            object? lastProp = propsPath?.LastOrDefault();

            // Only the last segment is checked. For example, [Settings, FolderName] becomes
            // [Settings, OutputFolderName], while a FolderName segment earlier in the path is left
            // alone.
            if (lastProp != null && lastProp.ToString() == "FolderName")
                propsPath![propsPath.Count - 1] = "OutputFolderName";
                
            return propsPath;
        }
    }
}
