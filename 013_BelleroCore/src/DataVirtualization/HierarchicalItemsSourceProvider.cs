/*
 * Keeps a set of expanded node ids on top of the paged items source so that a flat, virtualized
 * grid can show a tree. Each page request carries a snapshot of that set, and each row built from
 * a page gets its expanded flag from the same set. Every Mark method changes the set and asks for
 * a refresh only when the set really changed or the caller forces it. Each returns whether the set
 * changed.
 */
using Bellero.Core.TabManagement;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellero.Core.DataVirtualization
{
    public class HierarchicalItemsSourceProvider<TModel, TService> : ItemsSourceProvider<TModel, TService>, IHierarchicalPagedItemsSource
        where TModel : class
        where TService : class, IPagedDataProviderService
    {
        /// <summary>
        /// Shared by the filter step and the item step. An id stays in the set until it is
        /// collapsed, whether or not its row is still loaded.
        /// </summary>
        protected HashSet<Guid> ExpandedIds { get; } = new HashSet<Guid>();

        public HierarchicalItemsSourceProvider(StoreInfo storeInfo, IServiceClientFactory serviceClientFactory, IAppEnvService appEnvService, Func<TModel, GridViewItem> createItemDelegate, bool showValidationErrors = false, Guid? screenId = null) : 
            base(storeInfo, serviceClientFactory, appEnvService, createItemDelegate, showValidationErrors, screenId)
        {

        }

        /// <summary>
        /// A null filter object is left alone. Otherwise the expanded ids are copied into a new
        /// list, so later expand or collapse calls do not alter a filter that was already built.
        /// </summary>
        protected override void ApplyAdditionalFiltersOverride(PageFilters pageFilters)
        {
            if (pageFilters == null)
            {
                return;
            }

            pageFilters.IncludeChildrenFor = ExpandedIds.ToList();
        }

        /// <summary>
        /// The factory's item is cast to IHierarchicalGridViewItem, so the delegate must build
        /// items of that kind or the cast throws InvalidCastException.
        /// </summary>
        protected override GridViewItem CreateItem(TModel element)
        {
            var result = base.CreateItem(element);
            ((IHierarchicalGridViewItem)result).IsExpanded = IsExpanded(result.UniqueId);
            
            return result;
        }

        /// <summary>
        /// Adds the id without requesting a refresh, so a caller can prepare expanded nodes before
        /// the first load or batch them before a later refresh.
        /// </summary>
        public virtual void AddItemToExpand(Guid id)
        {
            ExpandedIds.Add(id);
        }

        public virtual bool MarkItemExpanded(Guid id, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true)
        {
            var added = ExpandedIds.Add(id);
            if (added || forceRefresh)
            {
                RequestRefresh(refreshCompletedCallback, delayed);
            }

            return added;
        }

        /// <summary>
        /// Unlike MarkItemsCollapsed, a null collection throws here. Ids already expanded count as
        /// unchanged, so for ids {a, b} with a already present the method returns true and
        /// refreshes once.
        /// </summary>
        public virtual bool MarkItemsExpanded(ICollection<Guid> ids, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true)
        {
            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            var result = false;
            foreach (var id in ids)
            {
                var added = ExpandedIds.Add(id);
                if (added && !result)
                {
                    result = true;
                }
            }
            if (result || forceRefresh)
            {
                RequestRefresh(refreshCompletedCallback, delayed);
            }

            return result;
        }

        public virtual bool MarkItemCollapsed(Guid id, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true)
        {
            var removed = ExpandedIds.Remove(id);
            if (removed || forceRefresh)
            {
                RequestRefresh(refreshCompletedCallback, delayed);
            }

            return removed;
        }

        /// <summary>
        /// A null collection returns false with no refresh, even when forceRefresh is set.
        /// </summary>
        public virtual bool MarkItemsCollapsed(ICollection<Guid> ids, Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true)
        {
            if (ids == null)
            {
                return false;
            }

            // Each expanded id is tested against the caller's collection, so the cost depends on
            // how fast that collection's Contains is.
            var removed = ExpandedIds.RemoveWhere(ids.Contains) > 0;
            if (removed || forceRefresh)
            {
                RequestRefresh(refreshCompletedCallback, delayed);
            }

            return removed;
        }

        public virtual bool MarkAllItemsCollapsed(Action refreshCompletedCallback = null, bool forceRefresh = false, bool delayed = true)
        {
            // The emptiness check must come before Clear, because afterwards the count is always
            // zero.
            var removed = ExpandedIds.Count != 0;
            ExpandedIds.Clear();
            if (removed || forceRefresh)
            {
                RequestRefresh(refreshCompletedCallback, delayed);
            }

            return removed;
        }

        public virtual bool IsExpanded(Guid variableId)
        {
            return ExpandedIds.Contains(variableId);
        }
    }
}
