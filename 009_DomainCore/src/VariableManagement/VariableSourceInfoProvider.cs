/*
 * Exposes variables to the shared source-info provider base by wrapping each Variable in a
 * property collection and asking the injected variable service for the total variable count.
 */
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
  internal class VariableSourceInfoProvider : SourceInfoProviderBase<IVariableService, Variable>
  {
    public VariableSourceInfoProvider(IVariableService service) : base(service)
    {
    }

    public override PropertyInfoCollection ConvertToPropertyInfoCollection(Variable model)
    {
      if (model is null)
      {
        throw new System.ArgumentNullException(nameof(model));
      }

      return new GlobalVariablePropertyInfoCollectionWrapper(model);
    }

    public override async System.Threading.Tasks.Task<int> GetAllCountAsync()
    {
      // ConfigureAwait(true) resumes on the captured context after the service call.
      return await Service.GetAllVariableCountAsync().ConfigureAwait(true);
    }
  }
}
