using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Derived searchers supply the object type that picks the searchable properties and implement
    /// SearchAsync.
    /// </summary>
    internal abstract class NonBindingSearcherBase
    {
        private readonly ObjectType _objectType;

        /// <summary>
        ///     Gets or sets the bellero data path.
        /// </summary>
        /// <value>The bellero data path.</value>
        protected static string BelleRoDataPath { get; set; }

        /// <summary>
        ///     Gets the store info.
        /// </summary>
        /// <value>The store info.</value>
        protected StoreInfo StoreInfo { get; }

        /// <summary>
        ///     Gets the source info provider factory.
        /// </summary>
        /// <value>The source info provider factory.</value>
        protected ISourceInfoProviderFactory SourceInfoProviderFactory { get; }

        /// <summary>
        ///     Gets the condition checker.
        /// </summary>
        /// <value>The condition checker.</value>
        protected IConditionChecker ConditionChecker { get; }

        /// <summary>
        ///     Asynchronously searches for matching properties.
        /// </summary>
        /// <param name="searchInfo">The search info.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing an <see cref="IAsyncEnumerable{T}" /> that returns a collection of <see cref="IReferenceItem" />.</returns>
        public abstract IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, CancellationToken cancellationToken = default);

        protected NonBindingSearcherBase(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker, ObjectType objectType)
        {
            _objectType = objectType;
            StoreInfo = storeInfo;
            SourceInfoProviderFactory = sourceInfoProviderFactory;
            // BelleRoDataPath is static and shared by every searcher; only the first constructed
            // instance sets it, and later instances keep that value even if their service reports
            // a different path.
            if (BelleRoDataPath == null)
            {
                BelleRoDataPath = appEnvService.BelleRoDataPath;
            }
            ConditionChecker = conditionChecker;
        }

        /// <summary>
        ///     Determines whether a property is hidden
        /// </summary>
        /// <param name="objectInfo">The object info.</param>
        /// <param name="propertyFullName">The property full name.</param>
        /// <returns><c>true</c> if the property is hidden, <c>false</c> otherwise.</returns>
        public async Task<bool> IsPropertyHidden(ObjectInfo objectInfo, string propertyFullName)
        {
            // The available set depends on the object and the store's current conditions, so it is
            // fetched on every call and not cached.
            var availableProperties = await ConditionChecker.GetAvailablePropertiesAsync(objectInfo, StoreInfo).ConfigureAwait(false);
            // A property is hidden exactly when it is absent from the available set, so an unknown
            // name also counts as hidden.
            return !availableProperties.Contains(propertyFullName);
        }

        /// <summary>
        ///     Asynchronously searches in matched property objects.
        /// </summary>
        /// <param name="matchedPropertyObjects">The matched property objects.</param>
        /// <param name="searchText">The search text.</param>
        /// <param name="isCaseSensitive">if set to <c>true</c> [is case sensitive].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task containing an <see cref="IAsyncEnumerable{T}" /> that returns a collection of <see cref="IReferenceItem" />.</returns>
        protected virtual async IAsyncEnumerable<IReferenceItem> SearchInMatchedPropertyObjectsAsync(IAsyncEnumerable<PropertyObject> matchedPropertyObjects, string searchText, bool isCaseSensitive, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The property list is materialized once before enumeration so bellero data is read
            // a single time per search rather than once per matched object.
            var propertiesToSearch = GetSearchProperties().ToList();

            await foreach (var propertyObject in matchedPropertyObjects.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                foreach (var propertyToSearch in propertiesToSearch)
                {
                    // Every configured search property must exist on each object; a missing one
                    // aborts the whole enumeration with an exception instead of being skipped.
                    var property = propertyObject.GetProperty(GetMappedPropertyFullName(propertyToSearch)) ?? throw new InvalidOperationException($"Invalid property {propertyToSearch}");
                    // Only non-empty string values are matched; null, non-string and empty values
                    // never yield an item, whatever the search text.
                    if (!(property.GetValue() is string propertyValue) || string.IsNullOrEmpty(propertyValue) || !propertyValue.Like(searchText, isCaseSensitive))
                    {
                        continue;
                    }

                    // One reference item is yielded per matching property, so an object with two
                    // matching properties appears twice.
                    yield return NonBindingSearchHelper.CreateReferenceItem(property, propertyObject);
                }
            }
        }

        /// <summary>
        ///     Gets the properties to search.
        /// </summary>
        /// <returns>IEnumerable&lt;System.String&gt;.</returns>
        protected virtual IEnumerable<string> GetSearchProperties()
        {
            // Entries that are not strings are dropped, and the object type's name selects which
            // property list is read.
            return NonBindingSearchHelper.GetPropertiesToSearch(BelleRoDataPath, _objectType.ToString()).OfType<string>();
        }

        /// <summary>
        ///     Gets the full name for the given property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>System.String.</returns>
        protected virtual string GetMappedPropertyFullName(string propertyName)
        {
            // Returns the name unchanged; derived searchers override this when the configured
            // names differ from the full names on the property object.
            return propertyName;
        }
    }
}
