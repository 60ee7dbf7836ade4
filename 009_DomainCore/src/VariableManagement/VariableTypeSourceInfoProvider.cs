/*
 * Adds type-specific properties for variable types on top of the shared source-info provider base,
 * using the injected variable service. The override writes six named values from a VariableType
 * into the property wrapper, each typed through the primitive type mapped from a VariableTypes
 * value.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
  internal class VariableTypeSourceInfoProvider : SourceInfoProviderBase<IVariableService, VariableType>
  {
    public VariableTypeSourceInfoProvider(IVariableService service) : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertyInfoCollectionWrapper properties, VariableType model)
    {
      // The model is dereferenced with no null check, so it must be non-null; ParentId is typed as
      // Guid, the four Udt and symbol flags as Boolean, and FullName as String.
      properties.SetValue("ParentId", model.ParentId, PropertyTypeMapper.ToPrimitiveType(VariableTypes.Guid));
      properties.SetValue("IsUdtArray", model.IsUdtArray, PropertyTypeMapper.ToPrimitiveType(VariableTypes.Boolean));
      properties.SetValue("IsUdtStructure", model.IsUdtStructure, PropertyTypeMapper.ToPrimitiveType(VariableTypes.Boolean));
      properties.SetValue("IsUdtStructureElement", model.IsUdtStructureElement, PropertyTypeMapper.ToPrimitiveType(VariableTypes.Boolean));
      properties.SetValue("IsSymbolType", model.IsSymbolType, PropertyTypeMapper.ToPrimitiveType(VariableTypes.Boolean));
      properties.SetValue("FullName", model.FullName, PropertyTypeMapper.ToPrimitiveType(VariableTypes.String));
    }
  }
}
