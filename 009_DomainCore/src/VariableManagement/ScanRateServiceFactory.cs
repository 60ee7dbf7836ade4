/*
 * Creates a new scan rate service from the service provider on each call. Unlike the local
 * variable factory, it ignores the store info and the screen id.
 */
using System;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
  class ScanRateServiceFactory : IServiceFactory<IScanRateService>
  {
    private readonly IDomainServiceProvider _serviceProvider;

    public ScanRateServiceFactory(IDomainServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }
    public IScanRateService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
    {
      return _serviceProvider.CreateInstance<ScanRateService>();
    }
  }
}
