/*
 * Describes converters as sources by adding each converter's subtype as a string property named
 * ConverterType to the shared source information.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterSourceInfoProvider : SourceInfoProviderBase<IConverterService, Converter>
    {
        public ConverterSourceInfoProvider(IConverterService service)
            : base(service)
        {
        }

        protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, Converter model)
        {
            properties.SetValue("ConverterType", model.SubType, PrimitiveType.String);
        }
    }
}
