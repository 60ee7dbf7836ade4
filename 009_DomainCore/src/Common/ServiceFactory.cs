/*
 * Resolves a service by first asking the domain provider for a matching IServiceFactory<T>, which
 * receives the store and screen id. It falls back to resolving T directly when that factory is
 * absent or returns null; the overloads without a store or screen id pass null for them.
 */
using System;
using Bellero.Shared.Extensions;

namespace Domain.Core.Common
{
	internal class ServiceFactory : IServiceFactory
	{
		private readonly IDomainServiceProvider _domainServiceProvider;

		public ServiceFactory(IDomainServiceProvider domainServiceProvider) =>
			_domainServiceProvider = domainServiceProvider ?? throw new ArgumentNullException(nameof(domainServiceProvider));

		public T GetService<T>() where T : class => GetService<T>(null, null);
		public T GetService<T>(StoreInfo storeInfo) where T : class => GetService<T>(storeInfo, null);

		public T GetService<T>(StoreInfo storeInfo, Guid? screenId) where T : class
		{
			T service = _domainServiceProvider.GetOptionalService<IServiceFactory<T>>()?.GetService(storeInfo, screenId);
			if (service == null)
			{
				service = _domainServiceProvider.GetService<T>();
			}

			return service;
		}
	}
}
