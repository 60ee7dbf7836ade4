using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.PropertySystem
{
  /// <summary>
  /// This class deals with the special case default values for target properties. The Transfer.Type property
  /// depends on the series of the target; all other properties take their default from the property definition store.
  /// </summary>
  internal static class TargetDefaultValueManager
  {
    private const int DefaultTransferType = 1;
    private const int DefaultTransferTypeForIPC = 2;

    public static object GetDefaultValue(PropertyObject targetObject, string propertyFullName, IPropertyDefinitionStore propertyDefinitionStore)
    {
      if (propertyFullName == "Transfer.Type")
      {
        // Only the exact series "IPC/PC/AT" gets the alternative transfer type; the cast assumes
        // the object is a Target.
        return ((Target)targetObject).Series == "IPC/PC/AT" ? DefaultTransferTypeForIPC : DefaultTransferType;
      }
      // Every other property falls back to the store, looked up by the target's sub-type and the
      // full property name.
      return propertyDefinitionStore.GetDefaultValue(ObjectType.Target, targetObject.SubType, propertyFullName);
    }
  }
}
