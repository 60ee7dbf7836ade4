/*
 * Finds text matches inside the cells of each normal converter's Range list and yields one
 * reference item per matching cell. SearchAsync asks the converter service for converters whose
 * type is Normal and streams them into SearchInMatchedPropertyObjectsAsync. That method walks
 * every Range row and, within it, every cell name from GetSearchProperties. Results are produced
 * lazily, so cancellation can stop the search between items.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;


namespace Domain.Core.CrossReferenceManagement
{
    internal class ConverterDirectTextSearcher : NonBindingSearcherBase
    {
        private const string RangeProperty = "Range";

        private readonly IServiceFactory _serviceFactory;

        public ConverterDirectTextSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IAppEnvService appEnvService, IServiceFactory serviceFactory, IConditionChecker conditionChecker)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Converter)
        {
            _serviceFactory = serviceFactory;
        }

        protected override async IAsyncEnumerable<IReferenceItem> SearchInMatchedPropertyObjectsAsync(
            IAsyncEnumerable<PropertyObject> matchedPropertyObjects, string searchText, bool isCaseSensitive,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The cell names are materialized once, so every converter and every row reuses the
            // same list.
            var rangeCells = GetSearchProperties().ToList();
            await foreach (var propertyObject in matchedPropertyObjects.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // A converter with no Range rows yields nothing.
                var rangeCount = propertyObject.GetListItemCount(RangeProperty);
                for (var n = 0; n < rangeCount; n++)
                {
                    foreach (var rangeCell in rangeCells)
                    {
                        // The path is Range, the row index and the cell name joined together; for
                        // row 2 that means Range, "2" and the cell name. The invariant culture
                        // keeps the index digits the same in every locale.
                        var propName = PropertyExtensions.JoinPropertyNames(
                            [RangeProperty, n.ToString(CultureInfo.InvariantCulture), rangeCell]);
                        var property = propertyObject.GetProperty(propName);
                        // Cells that are not strings, or that are empty, are skipped before the
                        // pattern match.
                        if (property.GetValue() is not string value ||
                            string.IsNullOrEmpty(value) ||
                            !value.Like(searchText, isCaseSensitive))
                            continue;

                        yield return NonBindingSearchHelper.CreateReferenceItem(property, propertyObject, null);
                    }
                }
            }
        }
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var service = _serviceFactory.GetService<IConverterService>(StoreInfo);
            // The Normal filter keeps every other converter type out of the search.
            var converterQuery = ((IServiceBase)service).GetByFilterAsync<Converter>(x => x.ConverterType == ConverterType.Normal,
                null, cancellationToken);

            await foreach (var item in SearchInMatchedPropertyObjectsAsync(converterQuery, searchInfo.SearchText,
                               searchInfo.IsCaseSensitive, cancellationToken).ConfigureAwait(false))
            {
                // Checking here stops output as soon as cancellation is requested, even if the
                // inner search has already produced another item.
                if (cancellationToken.IsCancellationRequested)
                    yield break;
                yield return item;
            }
        }
    }
}
