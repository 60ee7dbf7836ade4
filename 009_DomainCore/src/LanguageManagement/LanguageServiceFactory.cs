/*
 * Creates a language service bound to one store by having the domain service provider construct
 * LanguageService with the given store info.
 */
using System;
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageServiceFactory : IServiceFactory<ILanguageService>
    {
        private readonly IDomainServiceProvider _serviceProvider;

        public LanguageServiceFactory(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public ILanguageService GetService(StoreInfo storeInfo = null, Guid? screenId = null)
        {
            // Though optional in the signature, storeInfo is required, so calling GetService()
            // with no arguments throws.
            if (storeInfo == null) throw Exceptions.ArgumentNull(nameof(storeInfo));
            return _serviceProvider.CreateInstance<LanguageService>(storeInfo);
        }
    }
}
