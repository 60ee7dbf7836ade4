/*
 * Supplies the per-property output for an address display element during screen code generation.
 * Four property names get special handling, and every other name is reported as unprocessed. Each
 * call returns a tuple holding whether the property was handled, whether its default was
 * overwritten, the property name and the value to write.
 */
using System;
using System.Threading.Tasks;
using Bellero.Shared.Helpers;
using static Domain.Core.Common.PrimitiveValueConverter;
using Domain.Core.PropertySystem;

namespace Domain.Core.CodeGeneration
{
    internal class AddressDisplayPropertyOutput : ScreenObjectPropertyGenerator
    {
        public AddressDisplayPropertyOutput(PropertyObject propertyObject, Common.IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        /// <summary>
        /// The tuple is built synchronously and wrapped with Task.FromResult, so no asynchronous
        /// work happens here.
        /// </summary>
        protected override Task<(bool, bool, string, object?)> GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            bool isPropProcessed;
            object? propValue = null;
            bool isProDefaultOverwritten = false;
            switch (property.Name)
            {
                case "CurrentValue":
                    isPropProcessed = true;
                    // A value that already converts to uint is written unchanged. Otherwise a
                    // string address is turned into its integer form by IpAddressHelper. Any other
                    // value leaves propValue null, but the property still counts as processed.
                    if (property.GetValue().TryConvert(out uint intValue))
                        propValue = intValue;
                    else if (property.GetValue() is string value)
                        propValue = IpAddressHelper.ConvertAddressToInteger(value);
                    break;
                case "ImagePath":
                    isPropProcessed = true;
                    // The overwritten flag follows whether the property still holds its default,
                    // because the written value comes from GetImagePathValue rather than from the
                    // property itself.
                    isProDefaultOverwritten = property.IsDefault();
                    propValue = GetImagePathValue();
                    break;
                case "RuntimeImagePath":
                    isPropProcessed = true;
                    propValue = GetRuntimeImagePath(property);
                    // A null runtime path is flagged as default overwritten.
                    isProDefaultOverwritten = propValue == null;
                    break;
                case "Shadow":
                    // Only a property whose Type is also "Shadow" goes through the shared shadow
                    // handling. A same-named property of another type is reported as unprocessed.
                    if (property.Type != "Shadow")
                    {
                        isPropProcessed = false;
                        break;
                    }
                    (isPropProcessed, isProDefaultOverwritten, _, propValue) = GetShadowPropertyOutput(property);
                    break;
                default:
                    isPropProcessed = false;
                    break;
            }

            return Task.FromResult((isPropProcessed, isProDefaultOverwritten, property.Name, propValue));
        }
    }
}
