using Domain.Core.BindingSystem;

namespace Domain.Core.CrossReferenceManagement
{
    /// <summary>
    /// Defines an interface for searching cross references.
    /// </summary>
    internal interface ICrossReferenceSearcher
    {
        /// <summary>
        /// Searches cross references in a given page filter and for given cross reference context.
        /// </summary>
        /// <param name="searchInfo">The search criteria</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>The list of reference items based on the search criteria asynchronously.</returns>
        IAsyncEnumerable<IReferenceItem> SearchAsync(
            SearchInfoBase searchInfo,
            CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Searcher registered for the search info kind <typeparamref name="TSearchInfo"/>.
    /// </summary>
    internal interface ICrossReferenceSearcher<TSearchInfo> : ICrossReferenceSearcher
        where TSearchInfo : SearchInfoBase
    {
    }
}
