/*
 * Serves paged queries (a count, a page of items, or the distinct values of a property) by merging
 * the caller's filters with filters held by the instance, then passing the result to three
 * abstract overrides that derived classes implement. Each public query returns an empty result at
 * once when ExpectsAdditionalFilter returns true but no additional filter has been added, so
 * derived classes are not asked for data in that state. The merge appends the additional filters,
 * fills in SearchText and applies UseOr and UseOrConditionForFilters, then runs the
 * ApplyAdditionalFiltersOverride hook. RequestRefresh raises RefreshRequest on the WPF dispatcher,
 * and the consumer reports back through RefreshCompleted, which raises SortOrFilterCompleted and
 * runs the stored callback.
 */
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.DataVirtualization
{
    /// <summary>
    /// A base instance of IPagedItemsSource which can perform limited filtering on results.
    /// </summary>
    public abstract class PagedItemsSourceBase : IPagedItemsSource
    {
        //  Properties

        private readonly IList<PageFilterItem> _additionalFilters = new List<PageFilterItem>();
        /// <summary>
        /// Used by RequestRefreshInternal when deferInvoke is true, to postpone raising
        /// RefreshRequest; it is created with ContextIdle dispatcher priority.
        /// </summary>
        private readonly DelayedMethodInvoker _delayedInvoker;
        /// <summary>
        /// Holds the callback from the latest RequestRefresh call, and a later call replaces it;
        /// RefreshCompleted reads and clears it, so each stored callback runs at most once.
        /// </summary>
        private Action _refreshCompletedCallback;

        //  Construction

        /// <summary>
        /// Initialized the instance.
        /// </summary>
        protected PagedItemsSourceBase()
        {
            _delayedInvoker = new DelayedMethodInvoker(100, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        //  Events

        public event EventHandler RefreshRequest;

        //  IPagedItemsSource Properties

        public PageFilters PageFilters { get; set; }

        public IList<SortDescription> SortDescriptions { get; set; }

        /// <summary>
        /// Fallback search text: it is copied into outgoing filters only when those filters carry
        /// no search text of their own.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// When set, this replaces UseOr on every merged filter set, because it is applied after
        /// UseOr; null leaves UseOr in effect.
        /// </summary>
        public bool? UseOrConditionForFilters { get; set; }

        /// <summary>
        /// Holds the last count from GetCountAsync, including the 0 returned when a required
        /// additional filter is absent.
        /// </summary>
        public int EvaluatedCount { get; private set; }

        public PageRequest GetPageRequest()
        {
            // Offset and page size are 0 because only the sort and filter state is carried; the
            // filters come from GetPageFiltersOverride, which returns PageFilters by default.
            var pageRequest = new PageRequest(0, 0, SortDescriptions, GetPageFiltersOverride());

            pageRequest.Filters.UseOr = UseOr;
            // With clone set to false, ApplyAdditionalFilters constructs a new PageRequest from
            // this one's offset, page size, sorts and filters before appending to its filters.
            return ApplyAdditionalFilters(pageRequest, false);
        }

        /// <summary>
        /// Derived classes can replace the filters that GetPageRequest uses.
        /// </summary>
        protected virtual IEnumerable<PageFilterItem> GetPageFiltersOverride()
        {
            return PageFilters;
        }

        //  IPagedItemsSource methods

        public async Task<int> GetCountAsync(PageFilters filters)
        {
            // Returns 0 without calling GetCountOverrideAsync when ExpectsAdditionalFilter is true
            // and no AddAdditionalFilter call has been made yet.
            if (ExpectsAdditionalFilter() && _additionalFilters.Count == 0)
            {
                return EvaluatedCount = 0;
            }
            // The merge works on a new PageFilters instance, so the appended filters land on that
            // object and not on the caller's.
            filters = ApplyAdditionalFilters(filters);
            var countResult = await GetCountOverrideAsync(filters).ConfigureAwait(true);
            EvaluatedCount = countResult;
            return countResult;
        }

        public Task<IList> GetItemsAsync(PageRequest pageRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (pageRequest == null)
            {
                throw new ArgumentNullException(nameof(pageRequest));
            }
            // Sets UseOr on the request's filters before merging; ApplyAdditionalFiltersCore may
            // then replace it with UseOrConditionForFilters.
            pageRequest.Filters.UseOr = UseOr;
            // Uses the same early return as GetCountAsync, here yielding an empty list as an
            // already completed task.
            if (ExpectsAdditionalFilter() && 0 == _additionalFilters.Count)
            {
                return Task.FromResult((IList)Array.Empty<object>());
            }
            pageRequest = ApplyAdditionalFilters(pageRequest);
            return GetItemsOverrideAsync(pageRequest, cancellationToken);
        }

        /// <summary>
        /// The argument check runs synchronously, so a null property throws at the call rather than
        /// inside the returned task.
        /// </summary>
        public Task<ICollection<object>> GetPropertyValuesAsync(PageFilters filters, string property, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            return GetPropertyValuesCoreAsync(filters, property, cancellationToken);
        }

        private async Task<ICollection<object>> GetPropertyValuesCoreAsync(PageFilters filters, string property, CancellationToken cancellationToken)
        {
            if (ExpectsAdditionalFilter() && 0 == _additionalFilters.Count)
            {
                return Array.Empty<object>();
            }
            filters = ApplyAdditionalFilters(filters);
            // Drops the filter on the requested property, so the returned values are not narrowed
            // by that property's own filter; for example, a column's value list still offers
            // values the user has currently filtered out.
            filters.RemoveFirst(f => f.PropertyName == property);
            // ConfigureAwait(true) resumes on the captured context, such as the UI thread, before
            // any sorting happens.
            var result = await GetPropertyValuesOverrideAsync(filters, property, cancellationToken).ConfigureAwait(true);
            // A null result and an empty result both become an empty array, so callers of this
            // method do not receive null.
            if (result == null || result.Count == 0)
            {
                return Array.Empty<object>();
            }
            var alphaNumericProperties = GetAlphaNumericProperties();
            // Only properties named by GetAlphaNumericProperties are re-sorted; all others keep
            // the order the override returned.
            if (alphaNumericProperties == null || alphaNumericProperties.Count == 0 || !alphaNumericProperties.Contains(property))
            {
                return result;
            }
            var alphaNumericComparer = new AlphaNumericComparer('.');
            // Values are keyed by "as string", so non-string values sort as null keys under the
            // AlphaNumericComparer built with '.'.
            return result.OrderBy(v => v as string, alphaNumericComparer).ToList(result.Count);
        }

        /// <summary>
        /// Gets the names of the properties that should be sorted alpha-numerically.
        /// </summary>
        /// <returns>Names of the properties that should be sorted alpha-numerically.</returns>
        protected virtual ICollection<string> GetAlphaNumericProperties()
        {
            return Array.Empty<string>();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The callback is stored before the
        /// dispatcher hop so that RefreshCompleted can find it.
        /// </summary>
        public async void RequestRefresh(Action callBack = null, bool deferInvoke = true)
        {
            _refreshCompletedCallback = callBack;
            // Raises RefreshRequest through the application dispatcher at Loaded priority, so the
            // handlers run on the UI thread.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => RequestRefreshInternal(deferInvoke), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public event EventHandler SortOrFilterCompleted;

        private void RequestRefreshInternal(bool deferInvoke)
        {
            // Copies the event to a local so that an unsubscribe between the check and the call
            // cannot null it; with no subscribers, nothing is raised.
            var rr = RefreshRequest;
            if (rr == null)
            {
                return;
            }
            if (deferInvoke)
            {
                // The deferred path hands the raise to the DelayedMethodInvoker instead of calling
                // the handlers directly.
                _delayedInvoker.InvokeDelayed(() => rr(this, EventArgs.Empty));
            }
            else
            {
                rr(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The consumer calls this after reloading. Only the Filter and Sort reasons raise
        /// SortOrFilterCompleted, while the stored callback runs for any reason.
        /// </summary>
        public async void RefreshCompleted(RefreshReason reason)
        {
            if (RefreshReason.Filter == reason || RefreshReason.Sort == reason)
            {
                SortOrFilterCompleted?.Invoke(this, EventArgs.Empty);
            }
            // The field is read and cleared before awaiting, so a RequestRefresh that arrives
            // meanwhile stores a new callback that this call will not consume.
            var refreshCompletedCallback = _refreshCompletedCallback;
            _refreshCompletedCallback = null;
            if (refreshCompletedCallback != null)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(refreshCompletedCallback, System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }
        /// <summary>
        /// When overridden returns true if any additional filters are required before retrieving records,
        /// otherwise returns false.
        /// </summary>
        /// <returns>true if any additional filters are required before retrieving records,
        /// otherwise returns false.</returns>
        protected virtual bool ExpectsAdditionalFilter()
        {
            return false;
        }

        public void AddAdditionalFilter(PageFilterItem filterItem)
        {
            if (filterItem == null)
            {
                throw new ArgumentNullException(nameof(filterItem));
            }
            _additionalFilters.Add(filterItem);
        }

        public void AddAdditionalFilter(string propertyName, ICollection values, FilterConditionType conditionType = default)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            _additionalFilters.Add(new PageFilterItem(propertyName, values, conditionType, false));
        }

        public void AddAdditionalFilter(string propertyName, object value, FilterConditionType conditionType = default)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            _additionalFilters.Add(new PageFilterItem(propertyName, new[] { value }, conditionType, false));
        }

        public bool RemoveAdditionalFilter(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            // Removes every filter with that property name, not just the first, and returns false
            // when none matched.
            return _additionalFilters.RemoveAll(x => x.PropertyName == propertyName) > 0;
        }

        public void ClearAdditionalFilters()
        {
            _additionalFilters.Clear();
            // Clearing also resets UseOr to false.
            UseOr = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether all filters should use an Any condition by default instead of All condition.
        /// </summary> 
        public bool UseOr { get; set; }

        private PageFilters ApplyAdditionalFilters(PageFilters pageFilters)
        {
            // Builds a new PageFilters (an empty one for null input) so the appends below go onto
            // it; UseOr is then set from this instance.
            pageFilters = pageFilters == null ? new PageFilters() : new PageFilters(pageFilters);
            pageFilters.UseOr = UseOr;
            ApplyAdditionalFiltersCore(pageFilters);
            return pageFilters;
        }

        private PageRequest ApplyAdditionalFilters(PageRequest pageRequest, bool clone = true)
        {
            PageRequest result = clone ? pageRequest : new PageRequest(pageRequest.Offset, pageRequest.PageSize, pageRequest.SortDescriptions, pageRequest.Filters);
            ApplyAdditionalFiltersCore(result.Filters);
            return result;
        }

        private void ApplyAdditionalFiltersCore(PageFilters pageFilters)
        {
            if (_additionalFilters.Count > 0)
            {
                // Additional filters are appended after the incoming ones, with no check for
                // duplicates.
                pageFilters.AddRange(_additionalFilters);
            }
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Incoming search text wins: filters that already carry "abc" keep it even when
                // SearchText is "x".
                if (string.IsNullOrEmpty(pageFilters.SearchText))
                {
                    pageFilters.SearchText = SearchText;
                }
            }
            if (UseOrConditionForFilters.HasValue)
            {
                // This is applied after UseOr, so it takes precedence: UseOr false with
                // UseOrConditionForFilters true yields true.
                pageFilters.UseOr = UseOrConditionForFilters.Value;
            }
            // Runs last, so derived classes see and can adjust the fully merged filters.
            ApplyAdditionalFiltersOverride(pageFilters);
        }

        protected virtual void ApplyAdditionalFiltersOverride(PageFilters pageFilters)
        { }

        //  Virtual methods that must be overridden in derived classes.
        protected abstract Task<int> GetCountOverrideAsync(PageFilters filters);

        /// <summary>
        /// Receives a request already merged with the additional filters; it is not called when the
        /// early return applies.
        /// </summary>
        protected abstract Task<IList> GetItemsOverrideAsync(PageRequest pageRequest, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Receives filters without the requested property's own filter; the caller turns a null or
        /// empty result into an empty array.
        /// </summary>
        protected abstract Task<ICollection<object>> GetPropertyValuesOverrideAsync(PageFilters filters, string property, CancellationToken cancellationToken = default(CancellationToken));
    }
}
