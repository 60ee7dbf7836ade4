/*
 * Bundles a page window (offset and size) with sort descriptions and filters. It checks the window
 * and gives each request its own copies of the sort list and the filter collection. WithIndex
 * reuses the sorting and filters to ask for a single row.
 */
namespace Domain.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PageRequest
    {
        /// <summary>
        /// A zero-length array, used as the IList when no sorting is given, so calling Add on it
        /// throws NotSupportedException. Non-null input is copied into a new List instead.
        /// </summary>
        private static readonly IList<SortDescription> EmptySortDescriptions = new SortDescription[0];

        public PageRequest(int offset, int pageSize, IEnumerable<SortDescription> sortDescriptions = null, IEnumerable<PageFilterItem> filters = null)
        {
            // Offset 0 is accepted and only negative values throw; a PageSize of 0 is accepted
            // too.
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "offset must be greater than zero.");
            }

            if (pageSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize), "pageSize must be greater than or equal to zero.");
            }

            this.Offset = offset;
            this.PageSize = pageSize;
            this.SortDescriptions = sortDescriptions?.ToList() ?? EmptySortDescriptions;
            // A new unfrozen collection is built, an empty one without filters, so setting the
            // search text or UseOr on it changes this request only.
            this.Filters = filters == null ? new PageFilters() : new PageFilters(filters);
        }

        public PageRequest(int offset, int pageSize, IEnumerable<SortDescription> sortDescriptions = null, PageFilters filters = null)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "offset must be greater than zero.");
            }

            if (pageSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize), "pageSize must be greater than or equal to zero.");
            }

            this.Offset = offset;
            this.PageSize = pageSize;
            this.SortDescriptions = sortDescriptions?.ToList() ?? EmptySortDescriptions;
            // Passing a PageFilters picks its copy constructor, so SearchText, UseOr and
            // IncludeChildrenFor carry over. The IEnumerable overload above keeps only the items.
            this.Filters = filters == null ? new PageFilters() : new PageFilters(filters);
        }

        public int Offset { get; }

        public int PageSize { get; }

        public IList<SortDescription> SortDescriptions { get; }

        public PageFilters Filters { get; }

        /// <summary>
        /// A request for the single row at the index, with the same sorting and filters.
        /// </summary>
        public PageRequest WithIndex(int index)
        {
            // Filters is typed PageFilters, so this resolves to the second constructor and keeps
            // the search text. Example: index 5 gives Offset 5 and PageSize 1.
            return new PageRequest(index, 1, SortDescriptions, Filters);
        }
    }
}
