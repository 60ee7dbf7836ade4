/*
 * Connects a typed paged data service to the generic paging base. It supplies counts, pages of
 * models turned into grid rows by a caller-supplied factory, distinct values of a column, and the
 * position of an id. The service is looked up from the client factory on each use. That lookup
 * uses the store, which is either the one passed in or the current project, and the optional
 * screen id. When validation display is on, each loaded page gets one batched validation lookup,
 * and the results are attached to matching rows.
 */
using Bellero.Core.Annotations;
using Bellero.Core.TabManagement;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.DataVirtualization
{
    public class ItemsSourceProvider<TModel, TService> : PagedItemsSourceBase
        where TModel : class
        where TService : class, IPagedDataProviderService
    {
        private readonly IServiceClientFactory _clientFactory;
        private readonly IAppEnvService _appEnvService;
        private readonly bool _showValidationErrors;
        private readonly Guid? _screenId;

        /// <summary>
        /// Resolved anew on every access. Each paging call therefore goes through the factory with
        /// whatever store applies at that moment.
        /// </summary>
        public TService Service
        {
            get
            {
                return _screenId.HasValue
                    ? _clientFactory.GetInstance<TService>(StoreInfo, _screenId.Value)
                    : _clientFactory.GetInstance<TService>(StoreInfo);
            }
        }
        
        private IValidationDataProviderService ValidationDataProviderService => _clientFactory.GetInstance<IValidationDataProviderService>();

        protected Func<TModel, GridViewItem> ViewItemFactory { get; }
        
        /// <summary>
        /// The explicit store passed to the constructor wins. Without it the currently opened
        /// project is used, and if no project is open every call that needs the store throws.
        /// </summary>
        protected StoreInfo StoreInfo
        {
            get
            {
                var storeInfo = StoreInfoOverride;
                if (storeInfo != null)
                {
                    return storeInfo;
                }

                var currentProjectId = _appEnvService.CurrentProjectId;
                if (currentProjectId.HasValue)
                {
                    return new StoreInfo{ StoreType = StoreType.Project, StoreId = currentProjectId.Value};
                }

                throw new InvalidOperationException("Project not opened.");
            }
        }

        protected virtual StoreInfo StoreInfoOverride { get; }

        /// <summary>
        /// storeInfo may be null, in which case the store follows the current project. The factory,
        /// environment and item delegate must not be null.
        /// </summary>
        public ItemsSourceProvider(StoreInfo storeInfo,[NotNull] IServiceClientFactory serviceClientFactory, [NotNull] IAppEnvService appEnvService, Func<TModel, GridViewItem> createItemDelegate, bool showValidationErrors = false, Guid? screenId = null)
        {
            StoreInfoOverride = storeInfo;
            _clientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            ViewItemFactory = createItemDelegate ?? throw new ArgumentNullException(nameof(createItemDelegate));
            _showValidationErrors = showValidationErrors;
            _screenId = screenId;
        }

        /// <summary>
        /// Only reported to the base through ExpectsAdditionalFilter. This type does not read it in
        /// any other place.
        /// </summary>
        public bool IsParentFilterRequired { get; set; }

        protected override Task<int> GetCountOverrideAsync(PageFilters filters)
        {
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            return Service.GetCountForPagingAsync<TModel>(filters);
        }

        /// <summary>
        /// Rows are numbered from the request offset. With Offset 200, the third entity gets Index
        /// 202. Unique ids are gathered only when validation display is on, because they are used
        /// only for the validation lookup.
        /// </summary>
        protected override async Task<IList> GetItemsOverrideAsync(PageRequest pageRequest, CancellationToken cancellationToken = default)
        {
            var idx = 0;
            var itemViewModels = new List<GridViewItem>();
            var uniqueIds = new List<Guid>();
            await foreach (var entity in Service.GetByPageAsync<TModel>(pageRequest, cancellationToken).ConfigureAwait(true))
            {
                var item = CreateItem(entity);
                item.Index = idx + pageRequest.Offset;
                idx++;
                itemViewModels.Add(item);

                if (_showValidationErrors)
                {
                    uniqueIds.Add(item.UniqueId);
                }
            }

            // Skips the validation call when it is turned off or the page came back empty.
            if (!_showValidationErrors || itemViewModels.Count <= 0) return itemViewModels;

            // validation 
            var validationItems = await ValidationDataProviderService
                .GetValidationDataByObjectIdsAsync(uniqueIds, StoreInfo, cancellationToken).ConfigureAwait(true);
                
            // Rows with no entry in the returned map keep whatever ValidationItems they already
            // had.
            if (validationItems.Count > 0)
            {
                itemViewModels.ForEach(vm =>
                {
                    if (validationItems.TryGetValue(vm.UniqueId, out var validationItemViewModels))
                    {
                        vm.ValidationItems = validationItemViewModels;
                    }
                });
            }

            return itemViewModels;
        }

        protected virtual GridViewItem CreateItem(TModel element)
        {
            return ViewItemFactory(element);
        }

        /// <summary>
        /// Filters on the requested column are dropped, so the list of choices for a column is not
        /// narrowed by that column's own filter.
        /// </summary>
        protected override async Task<ICollection<object>> GetPropertyValuesOverrideAsync(PageFilters filters, string property, CancellationToken cancellationToken = default)
        {
            var cleanedFilters = new PageFilters(filters.Where(f => f.PropertyName != property));
            return await Service.GetPropertyValuesAsync<TModel>(property, cleanedFilters, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(true);
        }

        /// <summary>
        /// Only the "Name" column is reported as alphanumeric to the base.
        /// </summary>
        protected override ICollection<string> GetAlphaNumericProperties()
        {
            return new[] { "Name" };
        }

        /// <summary>
        /// Uses the base's current page request, so the index is computed under the same sort and
        /// filters the grid is showing.
        /// </summary>
        public Task<int?> GetIndexByIdAsync(Guid id)
        {
            var pageRequest = GetPageRequest();
            
            return Service.GetIndexByIdAsync<TModel>(pageRequest, id);
        }

        protected override bool ExpectsAdditionalFilter()
        {
            return IsParentFilterRequired;
        }
    }
}
