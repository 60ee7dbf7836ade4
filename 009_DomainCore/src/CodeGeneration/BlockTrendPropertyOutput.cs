/*
 * Overrides a single case for a block trend: a DataSource whose grandparent is named
 * DataScalesDivide is emitted with a number converted from its parent's name instead of its own
 * value. Every other property is returned unhandled, and nothing is ever ignored.
 */
using System;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class BlockTrendPropertyOutput : ScreenObjectPropertyGenerator
    {
        public BlockTrendPropertyOutput(PropertyObject propertyObject,
            IServiceFactory serviceFactory,
            CodeGenerationContext codeGenerationContext,
            Guid? screenId)
            : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)>
            GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            bool isHandled = false;
            object propertyValue = null;

            // Because of the null-conditional chain, a DataSource with no parent or no grandparent
            // falls through as unhandled instead of throwing.
            if (property.Name == "DataSource" && property.Parent?.Parent?.Name == "DataScalesDivide")
            {
                isHandled = true;
                propertyValue = Domain.Core.Common.PrimitiveValueConverter.TryConvertToNumber<int>(property.Parent.Name);
            }

            return Task.FromResult<(bool isHandled, bool ignore, string propertyName, object value)>((isHandled,
                false, property.Name, propertyValue));
        }
    }
}
