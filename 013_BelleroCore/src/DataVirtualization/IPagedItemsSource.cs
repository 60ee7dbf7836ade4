using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Bellero.Core.DataVirtualization
{
    /// <summary>
    /// Why a paged source was refreshed.
    /// </summary>
    public enum RefreshReason
    {
        Default,
        Sort,
        Filter
    }

    /// <summary>
    /// A source of items read page by page under the grid's filters and sort order.
    /// </summary>
    public interface IPagedItemsSource
    {
        event EventHandler RefreshRequest;

        PageFilters PageFilters { get; set; }

        IList<SortDescription> SortDescriptions { get; set; }

        Task<int> GetCountAsync(PageFilters filters);

        Task<IList> GetItemsAsync(PageRequest pageRequest, CancellationToken cancellationToken = default(CancellationToken));

        Task<ICollection<object>> GetPropertyValuesAsync(PageFilters filters, string property, CancellationToken cancellationToken = default(CancellationToken));

        void RefreshCompleted(RefreshReason reason);
    }

    /// <summary>
    /// A paged source of a tree: it keeps which rows are expanded.
    /// </summary>
    public interface IHierarchicalPagedItemsSource : IPagedItemsSource
    {
        bool MarkItemExpanded(Guid id, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true);

        bool MarkItemCollapsed(Guid id, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true);
    }
}
