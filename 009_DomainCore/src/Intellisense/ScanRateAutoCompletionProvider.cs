/*
 * Offers scan rate names as completions for scan-rate bindings in project stores. The outer
 * provider declares where it applies and creates a core for each request. The core reads the
 * normalized identifier and returns nothing for dotted input. Otherwise it queries the scan rate
 * service for names that start with the typed text. Each match becomes an information item whose
 * description shows the name and a scaled interval.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Intellisense
{
    internal class ScanRateAutoCompletionProvider : AutoCompletionProviderBase
    {
        #region Constructor

        private const int MaxPercentage = 100;
        private readonly IServiceFactory _serviceFactory;

        #endregion

        #region AutoCompletionProviderBase

        public override string ProviderName
        {
            get { return nameof(ScanRate); }
        }

        internal ScanRateAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }

        public override bool CanUseInStore(StoreType storeType)
        {
            return storeType == StoreType.Project;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            return bindingType == BindingType.ScanRate;
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            return new ScanRateAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        private sealed class ScanRateAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            private readonly IScanRateService _service;

            public ScanRateAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
                : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                // The scan rate service is resolved for the request's store, so completions come
                // only from that store's scan rates.
                _service = serviceFactory.GetService<IScanRateService>(autoCompletionRequest.StoreInfo);
            }

            public override Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                //Empty search text. Return all items.
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    return GetScanRateNames(string.Empty, cancellationToken);
                }

                //Property auto complete.
                if (AutoCompletionInfo.NormalizedIdentifier.IndexOf('.') >= 0)
                {
                    // A dot in the identifier means a member path, and scan rates offer no
                    // members, so the result is null rather than an empty list.
                    return Task.FromResult((ICollection<AutoCompletionItem>)null);
                }

                return GetScanRateNames(AutoCompletionInfo.NormalizedIdentifier, cancellationToken);
            }

            private async Task<ICollection<AutoCompletionItem>> GetScanRateNames(string searchText, CancellationToken cancellationToken)
            {
                var typeName = ObjectType.ScanRate.ToString();

                // The filter pattern is the search text with a trailing '%' wildcard, which gives
                // a prefix match; with empty text the pattern is just '%', so every name
                // qualifies. Only Name and Interval are projected, and each row becomes an item
                // whose detail multiplies Interval by MaxPercentage as a long before formatting: a
                // rate named Fast with Interval 5 shows as "Fast (500ms)".
                var task = _service.GetByFilterAsync<ScanRate, ScanRateInfo>(
                    c => EF.Functions.LikeEx(c.Name, searchText + '%'),
                    c => new ScanRateInfo { ScanRateName = c.Name, Interval = c.Interval }, cancellationToken).
                    Select(sInfo => new AutoCompletionItem(sInfo.ScanRateName, typeName, Kind.Information,
                    string.Format(CultureInfo.InvariantCulture, $"{sInfo.ScanRateName} ({sInfo.Interval * (long)MaxPercentage}ms)"))).ToListAsync(cancellationToken);
                return await task.ConfigureAwait(false);
            }

            /// <summary>
            /// Projection target for the query, holding just the two columns that the item text
            /// needs.
            /// </summary>
            private sealed class ScanRateInfo
            {
                public string ScanRateName { get; set; }

                public int Interval { get; set; }
            }
        }
    }

    #endregion
}
