/*
 * Offers converter names as completion items while an identifier is typed. The outer provider
 * holds the service factory, and GetImplementer uses it to create a per-request core that resolves
 * an IConverterService for the request's store. The core decides by the normalized identifier.
 * Empty or dot-free text becomes a prefix query on converter names, and each name becomes an
 * object-kind item typed as Converter. Text containing a dot yields a null list.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Intellisense
{
    internal class ConverterAutoCompletionProvider : AutoCompletionProviderBase
    {
        private readonly IServiceFactory _serviceFactory;

        public override string ProviderName
        {
            get
            {
                return "Converter";
            }
        }

        internal ConverterAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return false;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            return false;
        }

        /// <summary>
        /// Builds a new core for each request and passes the shared factory, so the core resolves
        /// its service against that request's store.
        /// </summary>
        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            return new ConverterAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed class ConverterAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            private readonly IConverterService _service;

            public ConverterAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
                : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                _service = serviceFactory.GetService<IConverterService>(autoCompletionRequest.StoreInfo);
            }

            /// <summary>
            /// An empty identifier lists all converters through an empty prefix, and text with no
            /// dot, e.g. "Sca", is filtered to names matching "Sca%". Anything containing a dot,
            /// e.g. "Sca.x", returns a completed task holding null without querying.
            /// </summary>
            public override Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    return GetConverterNames(string.Empty, cancellationToken);
                }
                else if (AutoCompletionInfo.NormalizedIdentifier.IndexOf('.') < 0)
                {
                    return GetConverterNames(AutoCompletionInfo.NormalizedIdentifier, cancellationToken);
                }

                return Task.FromResult<ICollection<AutoCompletionItem>>(null);
            }

            /// <summary>
            /// Only the Name column is projected in the query, and the % wildcard appended to the
            /// search text makes the match a prefix match. Each name then becomes an item whose
            /// type text is the Converter enum name.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetConverterNames(string searchText, CancellationToken cancellationToken)
            {
                var typeName = ObjectType.Converter.ToString();
                return await _service
                    .GetByFilterAsync<Converter, string>(
                        c => EF.Functions.LikeEx(c.Name, searchText + '%'),
                        c => c.Name,
                        cancellationToken)
                    .Select(name => new AutoCompletionItem(name, typeName, Kind.Obj))
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
