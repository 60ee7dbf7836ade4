/*
 * Each GetService call asks the domain service provider to create a new DriverService, whatever
 * store or screen id is passed.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture;

internal class DriverServiceFactory : IServiceFactory<IDriverService>
{
    private readonly IDomainServiceProvider _serviceProvider;

    public DriverServiceFactory(IDomainServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public IDriverService GetService(StoreInfo? storeInfo = null, Guid? screenId = null)
    { 
        return _serviceProvider.CreateInstance<DriverService>();
    }
}
