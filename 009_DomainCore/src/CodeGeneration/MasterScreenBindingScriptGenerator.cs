/*
 * Resolves bindings whose source is a master screen property into a path under the Container
 * object. Only the header and footer fill properties can be bound. Their first property segment is
 * rewritten into an internal canvas object and its Fill property. Requesting a master screen
 * property as a binding target always throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class MasterScreenBindingScriptGenerator : BindingScriptGeneratorBase
    {
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // Writing to master screen properties is not supported, so every target request fails
            // with a code generation exception.
            throw CodeGenerationExceptionHelper.CreateException("MasterScreen property bindings we do not write to RT", screenOutput);
        }

        /// <summary>
        /// Rewrites the first path segment in place. For example, [HeaderFill] with object "M"
        /// becomes Object [Container, _HeaderCanvas] and Property [Fill]. A null or empty list
        /// keeps the given object name and path.
        /// </summary>
        private static Task<BindingPointItem> GetMasterScreenBindingInfoInternal(IList<object?>? properties, string objectFullName)
        {
            if (properties != null && properties.Count > 0)
            {
                var (objectName, property) = GetMasterScreenBindingInfo(PrimitiveValueConverter.ConvertToString(properties[0]));
                objectFullName = objectName;
                properties[0] = property;
            }

            return Task.FromResult(new BindingPointItem {Object = new List<string> {"Container", objectFullName}, Property = properties});
        }

        public override Task<BindingPointItem> GetSourceScriptAsync( BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            if (bindingContext == null) throw new ArgumentNullException(nameof(bindingContext));
            if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));

            // Only the first binding source is used, and having none yields an empty binding
            // point.
            var source = bindingContext.Sources.FirstOrDefault();
            if (source == default(BindingSource))
            {
                return Task.FromResult(new BindingPointItem());
            }

            return GetMasterScreenBindingInfoInternal(GetProperties(source.PropertyFullName), source.ObjectFullName);
        }

        /// <summary>
        /// Any name other than HeaderFill or FooterFill throws InvalidOperationException, so an
        /// unsupported first segment aborts source generation.
        /// </summary>
        internal static (string, string) GetMasterScreenBindingInfo(string parentPropertyName)
        {
            switch (parentPropertyName)
            {
                case "HeaderFill":
                    return ("_HeaderCanvas", "Fill");
                case "FooterFill":
                    return ("_FooterCanvas", "Fill");
                default:
                    throw new InvalidOperationException("Only HeaderFill and FooterFill supports binding for master screen");
            }
        }
    }
}
