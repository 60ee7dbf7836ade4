/*
 * Handles three check box cases: the image path, the runtime image path, and a Shadow property
 * whose Type is also Shadow. Every other property goes back to the caller as unhandled, not
 * ignored, with a null value. Each handled case computes its value and decides separately whether
 * it is ignored.
 */
using System;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class CheckBoxPropertyOutput : ScreenObjectPropertyGenerator
    {
        public CheckBoxPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            Domain.Core.CodeGeneration.CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            bool isHandled = true;
            bool ignore;
            object propertyValue;

            switch (property.Name)
            {
                case "ImagePath":
                    // The image path value is computed even when the property is default and will
                    // be ignored.
                    ignore = property.IsDefault();
                    propertyValue = GetImagePathValue();
                    break;

                case "RuntimeImagePath":
                    // A property without a parent gives null, and a null runtime path is always
                    // ignored.
                    propertyValue = (property.Parent == null) ? null : GetRuntimeImagePath(property);
                    ignore = propertyValue == null;
                    break;

                case "Shadow":
                {
                    if (property.Type == "Shadow")
                    {
                        // Only the ignore flag and the value are taken from the shadow helper; its
                        // handled flag and name are discarded.
                        var (_, ignoreProperty, _, shadowPropertyOutput) = GetShadowPropertyOutput(property);
                        ignore = ignoreProperty;
                        propertyValue = shadowPropertyOutput;
                    }
                    else
                    {
                        // A property named Shadow with some other type is treated like any
                        // property that is not recognised.
                        goto default;
                    }

                    break;
                }

                default:
                    return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((false, false, property.Name,
                        null));
            }

            return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((isHandled, ignore,
                property.Name,
                propertyValue));
        }
    }
}
