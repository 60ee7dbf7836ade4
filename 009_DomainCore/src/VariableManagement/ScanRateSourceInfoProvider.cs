/*
 * Adds the scan rate's numeric Id as an extra "Id" property on top of the properties that the
 * generic source info base fills in.
 */
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
  class ScanRateSourceInfoProvider : SourceInfoProviderBase<IScanRateService, ScanRate>
  {
    public ScanRateSourceInfoProvider(IScanRateService service)
      : base(service)
    {
    }

    protected override void AddAdditionalProperties(PropertySystem.PropertyInfoCollectionWrapper properties, ScanRate model)
    {
      properties.SetValue("Id", model.Id);
    }
  }
}
