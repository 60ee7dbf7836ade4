/*
 * Customizes property output for a trend graph object. Only a DataSource property whose
 * grandparent is named "DataScalesDivide" is handled here. It returns its parent's name converted
 * to an int.
 */
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.CodeGeneration
{
    internal class TrendGraphPropertyOutput : ScreenObjectPropertyGenerator
    {
        public TrendGraphPropertyOutput(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, System.Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        { }

        protected override Task<(bool, bool, string, object)> GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            bool found = false;
            object value = null;

            if (property.Name == "DataSource")
            {
                // The null-conditional chain makes a missing parent or grandparent count as no
                // match, without throwing.
                if (property.Parent?.Parent?.Name == "DataScalesDivide")
                {
                    found = true;
                    value = PrimitiveValueConverter.TryConvertToNumber<int>(property.Parent.Name);
                }
            }

            // The result is already known, so it is wrapped synchronously. Unmatched properties
            // return found = false with a null value.
            return Task.FromResult((found, false, property.Name, value));
        }
    }
}
