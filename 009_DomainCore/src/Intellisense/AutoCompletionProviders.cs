/*
 * Owns the fixed set of completion providers and builds it once, on first use, handing the service
 * factory to those providers that take one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;

// ReSharper disable once CheckNamespace
namespace Domain.Core.Intellisense
{
	class AutoCompletionProviders : IAutoCompletionProviders
	{
		private readonly Lazy<IAutoCompletionProvider[]> _providers;

		public AutoCompletionProviders(IServiceFactory serviceFactory)
		{
			// The true flag makes the Lazy thread-safe, so concurrent first calls build a single
			// array; its order is the order in which AutoCompletionService queries the providers
			// and appends their items.
			_providers = new Lazy<IAutoCompletionProvider[]>(() => new IAutoCompletionProvider[]
			                                                       {new FunctionsAutoCompletionProvider(),
			                                                        new ConstantListAutoCompletionProvider(),
			                                                        new VariableAutoCompletionProvider(serviceFactory),
			                                                        new LocalVariableAutoCompletionProvider(serviceFactory),
			                                                        new RecipeAutoCompletionProvider(serviceFactory),
			                                                        new AlarmAutoCompletionProvider(serviceFactory),
			                                                        new LanguageAutoCompletionProvider(serviceFactory),
			                                                        new TargetAutoCompletionProvider(serviceFactory),
			                                                        new ScreenAutoCompletionProvider(serviceFactory),
			                                                        new DataLoggingAutoCompletionProvider(serviceFactory),
			                                                        new ConverterAutoCompletionProvider(serviceFactory),
			                                                        new ScanRateAutoCompletionProvider(serviceFactory),
			                                                        new EquipmentAutoCompletionProvider(serviceFactory)},
			                                                 true);
		}
	
		public IEnumerable<IAutoCompletionProvider> GetAutoCompletionProviders()
		{
			// Every call returns the same array instance.
			return _providers.Value;
		}

		/// <summary>
		/// Returns the first provider assignable to T, or default (null for reference types) when
		/// there is none.
		/// </summary>
		public T GetProvider<T>()
		{
			return _providers.Value.OfType<T>().FirstOrDefault();
		}
	}
}
