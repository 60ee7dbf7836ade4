/*
 * Hands out binding query providers by asking the injected bindings cache for the collection of a
 * given store, rejecting a null cache at construction and a null store on each call.
 */
using System;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common
{
	internal sealed class BindingQueryProviderSource : IBindingQueryProviderSource
	{
		private readonly IBindingsCache _bindingsCache;

		public BindingQueryProviderSource(IBindingsCache bindingsCache) =>
			_bindingsCache = bindingsCache ?? throw new ArgumentNullException(nameof(bindingsCache));

		public IBindingQueryProvider GetProvider(StoreInfo storeInfo) =>
			storeInfo == null ? throw new ArgumentNullException(nameof(storeInfo)) : _bindingsCache.GetBindingsCollection(storeInfo);
	}
}
