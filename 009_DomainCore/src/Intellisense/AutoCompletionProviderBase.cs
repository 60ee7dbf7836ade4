/*
 * Base class for providers that need per-request state. The public entry point checks its
 * arguments and turns away identifiers that look like method calls or string or numeric literals,
 * unless a derived class enables them through the two virtual flags. Otherwise it asks
 * GetImplementer for a fresh AutoCompletionProviderCore, whose override builds the list. A null
 * result means no items, and AutoCompletionService skips it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

// ReSharper disable once CheckNamespace
namespace Domain.Core.Intellisense
{
	public abstract class AutoCompletionProviderBase : IAutoCompletionProvider
	{
		public abstract string ProviderName { get; }

		protected abstract AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo,
		                                                             AutoCompletionRequest autoCompletionRequest);

		public abstract bool CanUseInStore(StoreType storeType);

		public abstract bool RequireScreenContext();

		public abstract bool CanUseWithBindingType(BindingType bindingType);

		/// <summary>
		/// A completed task holding null, the "no items" answer, rather than an empty list.
		/// </summary>
		protected static Task<ICollection<AutoCompletionItem>> Empty()
		{
			return Task.FromResult<ICollection<AutoCompletionItem>>(null);
		}

		public Task<ICollection<AutoCompletionItem>> GetAutoCompletionListAsync(AutoCompletionInfo autoCompletionInfo,
		                                                                        AutoCompletionRequest autoCompletionRequest,
		                                                                        CancellationToken cancellationToken = default)
		{
			if (autoCompletionInfo == null)
				throw new ArgumentNullException("autoCompletionInfo");
			if (autoCompletionRequest == null)
				throw new ArgumentNullException("autoCompletionRequest");
			// Both checks look at NormalizedIdentifier, and a null or empty identifier passes
			// them.
			if (!DoesSupportMethodInvocation && AutoCompletionHelper.IsMethodInvocation(autoCompletionInfo.NormalizedIdentifier))
				return Task.FromResult<ICollection<AutoCompletionItem>>(null);
			if (!DoesSupportStringOrNumericLiteral && AutoCompletionHelper.IsStringOrNumericLiteral(autoCompletionInfo.NormalizedIdentifier))
				return Task.FromResult<ICollection<AutoCompletionItem>>(null);
			return GetImplementer(autoCompletionInfo, autoCompletionRequest)
				.GetAutoCompletionListOverrideAsync(cancellationToken);
		}

		protected virtual bool DoesSupportMethodInvocation => false;

		protected virtual bool DoesSupportStringOrNumericLiteral => false;

		/// <summary>
		/// Holds the request, the parsed identifier info, the service factory and the property
		/// definition store for a single completion call.
		/// </summary>
		protected internal abstract class AutoCompletionProviderCore
		{
			[SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Only here for simple derived constructor code")]
			protected AutoCompletionProviderCore(IServiceFactory serviceFactory,
			                                     AutoCompletionRequest autoCompletionRequest,
			                                     AutoCompletionInfo autoCompletionInfo)
			{
				// The factory is null-checked before GetService is called on it, so a null factory
				// throws ArgumentNullException rather than failing in the lookup.
				ServiceFactory = serviceFactory ?? throw new ArgumentNullException("serviceFactory");
				AutoCompletionRequest = autoCompletionRequest ?? throw new ArgumentNullException("autoCompletionRequest");
				AutoCompletionInfo = autoCompletionInfo ?? throw new ArgumentNullException("autoCompletionInfo");
				PropertyDefinitionStore = serviceFactory.GetService<IPropertyDefinitionStore>();
			}

			public abstract Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken);

			public IServiceFactory ServiceFactory { get; }

			public AutoCompletionRequest AutoCompletionRequest { get; }

			public AutoCompletionInfo AutoCompletionInfo { get; }

			public IPropertyDefinitionStore PropertyDefinitionStore { get; }
		}
	}
}
