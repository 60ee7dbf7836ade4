/*
 * Entry point for code completion. It parses the text around the caret into an AutoCompletionInfo
 * through SyntaxParser and falls back to an empty identifier for blank input. It then selects the
 * providers that fit the request's provider name, store type, binding types and screen context.
 * These are queried one after another, and their non-null answers are merged into one
 * AutoCompletionCollection. A null return means no completion is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Intellisense.Internals;
using Domain.Core.Scripting;

// ReSharper disable once CheckNamespace
namespace Domain.Core.Intellisense
{
	class AutoCompletionService : IAutoCompletionService
	{
		private readonly IAutoCompletionProviders _autoCompletionProviders;
		
		public AutoCompletionService(IAutoCompletionProviders autoCompletionProviders)
		{
			_autoCompletionProviders = autoCompletionProviders ?? throw new ArgumentNullException("autoCompletionProviders");
		}

		public Task<AutoCompletionInfo> GetIdentifierForCompletionAsync(string text,
		                                                                int caretIndex,
		                                                                string prefix = null,
		                                                                CancellationToken cancellationToken = default)
		{
			return SyntaxParser.GetCompletionInfoAsync(text,
			                                           caretIndex,
			                                           prefix,
			                                           cancellationToken);
		}

		public Task<IList<SimpleToken>> GetSyntaxTokensForHighlight(string text,
		                                                            string prefix = null,
		                                                            CancellationToken cancellationToken = default)
		{
			return SyntaxParser.GetSyntaxTokensForHighlight(text,
			                                                prefix,
			                                                cancellationToken);
		}

		public async Task<AutoCompletionCollection> GetAutoCompletionListAsync(AutoCompletionRequest autoCompletionRequest,
		                                                                       CancellationToken cancellationToken = default)
		{
			if (autoCompletionRequest == null)
				throw new ArgumentNullException("autoCompletionRequest");
			var autoCompletionInfo = await GetIdentifierForCompletionAsync(autoCompletionRequest.Text,
			                                                               autoCompletionRequest.CaretPosition,
			                                                               autoCompletionRequest.DefaultPrefix,
			                                                               cancellationToken)
				                         .ConfigureAwait(false) ??
			                         GetDefault(autoCompletionRequest);
		
			if (autoCompletionInfo == null)
				return null;

			// A completion point lying after the caret cannot be completed, so the request yields
			// null.
			if (autoCompletionInfo.CompletionPosition > autoCompletionRequest.CaretPosition)
				return null;

			var providers = GetProviders(autoCompletionRequest);
			var result = new AutoCompletionCollection(autoCompletionInfo);
			// as bindableproperty providers and others can give items , just take any result whatever it comes  
			foreach (var provider in providers)
			{
				// Each provider is awaited before the next one starts, so items are appended in
				// registration order.
				var items = await provider.GetAutoCompletionListAsync(autoCompletionInfo,
				                                                      autoCompletionRequest,
				                                                      cancellationToken)
				                          .ConfigureAwait(false);
				if (items != null)
					result.Append(items);
			}

			return result;
		}

		private static AutoCompletionInfo GetDefault(AutoCompletionRequest autoCompletionRequest)
		{
			// Despite its name, hasText is true when the text is empty or the caret is at 0. Only
			// then, and only when IgnoreEmptyText is false, is an empty identifier at the caret
			// returned.
			var hasText = string.IsNullOrEmpty(autoCompletionRequest.Text) || autoCompletionRequest.CaretPosition == 0;
			if (autoCompletionRequest.IgnoreEmptyText == false && hasText)
				return new AutoCompletionInfo(string.Empty, string.Empty, autoCompletionRequest.CaretPosition);
			return null;
		}

		private IEnumerable<IAutoCompletionProvider> GetProviders(AutoCompletionRequest autoCompletionRequest)
		{
			// Screen context exists only for a screen id that ScriptBlockHelper does not classify
			// as the global script.
			var hasScreenContext = autoCompletionRequest.ScreenId.HasValue && !ScriptBlockHelper.IsGlobalScript(autoCompletionRequest.ScreenId.Value);
			var allProvider = _autoCompletionProviders.GetAutoCompletionProviders();
			return allProvider.Where(p => CanUseProvider(p, autoCompletionRequest, hasScreenContext));
		}

		private static bool CanUseProvider(IAutoCompletionProvider provider,
		                                   AutoCompletionRequest autoCompletionRequest,
		                                   bool hasScreenContext)
		{
			// A provider named by the request is always used, even if its own rules would exclude
			// it. This is the only way ConstantListAutoCompletionProvider, which rejects every
			// store and binding type, gets selected.
			if (!string.IsNullOrEmpty(autoCompletionRequest.ProviderName) && provider.ProviderName == autoCompletionRequest.ProviderName)
				return true;
			// A request naming Converter excludes every other provider.
			if (autoCompletionRequest.ProviderName == "Converter")
				return false;
			// Otherwise the provider must accept the store type and at least one filtered binding
			// type, and a provider that requires screen context needs one. The non-short-circuit |
			// always calls RequireScreenContext but gives the same result as ||.
			return provider.CanUseInStore(autoCompletionRequest.StoreInfo.StoreType) &&
			       autoCompletionRequest.FilteredBindingTypes.Any(provider.CanUseWithBindingType) && (!provider.RequireScreenContext() | hasScreenContext);
		}
	}
}
