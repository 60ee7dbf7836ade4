/*
 * Loads all variable types once, on first request, from the variable service of the configured
 * store, and then returns that same task to every caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.ValidationSystem
{
	public class VariableTypeCache : IVariableTypeCache
	{
		private readonly IServiceFactory _serviceFactory;
		private readonly StoreInfo _storeInfo;
		private readonly AsyncLazy<IVariableTypeCollection> _variableTypes;

		public VariableTypeCache(IServiceFactory serviceFactory, StoreInfo storeInfo)
		{
			_serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
			_storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
			// The service is not resolved here; AsyncLazy runs GetVariableTypesAsync only when
			// Value is first read.
			_variableTypes = new AsyncLazy<IVariableTypeCollection>(GetVariableTypesAsync);
		}

		public Task<IVariableTypeCollection> GetAllVariableTypesAsync(CancellationToken cancellationToken = default)
		{
			// Every call after the first returns the same task, so the types are fetched once per
			// cache instance.
			return _variableTypes.Value;
		}

		private Task<IVariableTypeCollection> GetVariableTypesAsync()
		{
			return _serviceFactory.GetService<IVariableService>(_storeInfo).GetAllVariableTypeInfoAsync();
		}
	}
}
