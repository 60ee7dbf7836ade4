/*
 * Suggests language table texts for language-table-text bindings. Each request gets a fresh core
 * from GetImplementer; the core's constructor resolves the language service for the request's
 * store, and the core then searches for texts whose "Id:LanguageText" form contains the typed
 * identifier, turning each hit into a completion item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;

namespace Domain.Core.Intellisense
{
    internal partial class LanguageAutoCompletionProvider : AutoCompletionProviderBase
    {
        private readonly IServiceFactory _serviceFactory;

        public override string ProviderName => "Language";

        internal LanguageAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return true;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        /// <summary>
        /// Reports string and numeric literals as supported, unlike the functions provider, which
        /// returns null for them.
        /// </summary>
        protected override bool DoesSupportStringOrNumericLiteral => true;

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            return bindingType == BindingType.LanguageTableText;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            // A new core is built for every request, so the language service is looked up again
            // each time.
            return new LanguageAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed partial class LanguageAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            private readonly ILanguageService _service;

            public LanguageAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo) : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                _service = serviceFactory.GetService<ILanguageService>(autoCompletionRequest.StoreInfo);
            }

            public override Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                // A null identifier becomes an empty string, so the predicate below never calls
                // IndexOf with null.
                var searchText = string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier) ? string.Empty : AutoCompletionInfo.NormalizedIdentifier;

                return GetLanguageTextNames(searchText, cancellationToken);
            }

            private async Task<ICollection<AutoCompletionItem>> GetLanguageTextNames(string searchText, CancellationToken cancellationToken)
            {
                // The search is case-insensitive over the same "Id:LanguageText" string that is
                // shown, so "12:he" and "hello" both find Id 12 with text "Hello"; the
                // cancellation token reaches both the query and the list it is read into.
                var result = (from item in await _service.GetLanguageTextsForTableAsync(x => (x.Id + ":" + x.LanguageText).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0, cancellationToken: cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false)
                              select new AutoCompletionItem(item.Id + ":" + item.LanguageText, kind: Kind.Class)).ToList();

                // Null rather than an empty list signals no matches.
                return result.Any() ? result : null;
            }
        }
    }
}
