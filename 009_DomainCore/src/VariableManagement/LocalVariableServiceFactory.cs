/*
 * Creates a local variable service bound to one screen and one store. Both arguments are optional
 * in the signature but must be supplied at runtime.
 */
using System;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.VariableManagement
{
  class LocalVariableServiceFactory : IServiceFactory<ILocalVariableService>
  {
    readonly IDomainServiceProvider _serviceProvider;

    public LocalVariableServiceFactory(IDomainServiceProvider serviceProvider)
    {
      _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public ILocalVariableService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
    {
      if (storeInfo == null)
        throw Exceptions.ArgumentNull(nameof(storeInfo));

      // A null here means no screen was given. The screenId.Value call below relies on this check.
      if (screenId == null)
        throw Exceptions.ArgumentNull(nameof(screenId));

      return _serviceProvider.CreateInstance<LocalVariableService>(screenId.Value, storeInfo);
    }
  }
}
