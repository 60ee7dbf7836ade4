/*
 * Creates scan rate repositories over the Variables.db file in the project's temporary folder. Any
 * model type other than ScanRate is rejected as not supported.
 */
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
  class ScanRateRepositoryFactory : ProjectRepositoryFactoryBase
  {
    const string VariableDbName = "Variables.db";
    public ScanRateRepositoryFactory(IDomainServiceProvider serviceProvider) :
      base(serviceProvider)
    {
    }

    protected override IRepositoryBase<TModel> CreateOverride<TModel>(StoreInfo storeInfo, string projectTempPath)
    {
      if (typeof(TModel) != typeof(ScanRate))
      {
        throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(typeof(TModel)));
      }

      var dbPath = Path.Combine(projectTempPath, VariableDbName);
      // The cast matches because TModel was checked to be ScanRate above.
      return ServiceProvider.CreateInstance<ScanRateRepository>(dbPath, storeInfo) as IRepositoryBase<TModel>;
    }
  }
}
