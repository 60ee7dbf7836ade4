/*
 * Base view model for a paged data grid document. It tracks the grid's selected row ranges, loads
 * the model objects behind them for the shared selection context, and keeps the grid, its page
 * source and its filters in step with store changes. Grid selection changes arrive through
 * SelectedItemsChanged, are deferred, and are then loaded through the service from GetService and
 * published via PrepareSelectedObjectArgsAsync. Store change notifications arrive in
 * SelectObjectsOverrideAsync, which either refreshes the page source and reselects rows or patches
 * loaded grid items in place. SelectedRanges, SelectedObjectId and DataGridSelectionInfo are the
 * shared selection state, and requests written to DataGridSelectionInfo carry row, column, edit
 * and focus settings for the grid.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Bellero.Core.Annotations;
using Bellero.Core.BindingManagement;
using Bellero.Core.Controls;
using Bellero.Core.DataVirtualization;
using Bellero.Core.Events;
using Bellero.Shared.Extensions;
using Bellero.ThemesShared.Controls;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Helpers;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Range = Domain.Core.Common.Range;
using RangeCollection = Domain.Core.Common.RangeCollection;

#endregion

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// Subclasses supply the service, item creation and add command logic. TModel must carry a
    /// UniqueId, and every lookup, reselection and update here is keyed on it.
    /// </summary>
    public abstract class DataGridViewModelBase<TModel, TService> : EditableDocumentViewModelBase, IDataGridViewModelBase
        where TModel : class, IUniqueModel where TService : class, IPagedDataProviderService
    {
        /// <summary>
        /// Selection callbacks from the grid are queued through this invoker, built with a delay of
        /// 100 and Background dispatcher priority, so handling a grid selection change is deferred
        /// instead of running inside SelectedItemsChanged.
        /// </summary>
        private readonly DelayedMethodInvoker _delayedSelectionInvoker = new DelayedMethodInvoker(100, DispatcherPriority.Background);

        /// <summary>
        /// Last selection request pushed to the grid. It also carries a one-shot PropertyFullName
        /// that PrepareSelectedObjectArgsAsync consumes.
        /// </summary>
        private SelectionInfo _dataGridSelectionInfo;
        /// <summary>
        /// Starts true. OnDeactivate with close sets it false, and OnActivate sets it back before
        /// base activation.
        /// </summary>
        private bool _isPageSourceEnabled = true;
        /// <summary>
        /// Free-text search value. The Filter setter writes it directly and ClearFilterText nulls
        /// it.
        /// </summary>
        private string _filter;
        private ItemsSourceProvider<TModel, TService> _pageSource;

        /// <summary>
        /// Resolved once in the constructor and used by UpdateValidationAsync to reload validation
        /// items for grid rows.
        /// </summary>
        private readonly IValidationDataProviderService _validationDataProviderService;

        protected abstract IServiceBase GetService();

        protected abstract TModel CreateNewItemToAdd();

        protected abstract bool CanAdd(object context);

        protected abstract void OnAdd(object context);

        /// <summary>
        /// Property names whose change always forces a page refresh in IsRefreshRequired. It is
        /// empty by default, so only the other conditions apply unless a subclass overrides it.
        /// </summary>
        protected virtual string[] PropertyChangesRequireRefresh { get; } = Array.Empty<string>();

        protected DataGridViewModelBase([NotNull] IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
        {
            if (uiServiceProvider == null) throw new ArgumentNullException(nameof(uiServiceProvider));

            // Binds the add command to the abstract OnAdd and CanAdd, so each subclass decides
            // when adding is available and what it does.
            AddCommand = new DelegateCommand(OnAdd, CanAdd);

            _validationDataProviderService =
                uiServiceProvider.Resolve<IDomainServiceProvider>().GetService<IValidationDataProviderService>();

            // Subscribes OnProjectClosed so page filters, search text and grid filters are reset
            // when a project closes.
            uiServiceProvider.Resolve<IEventManager>().Subscribe<ProjectClosedEventArgs>(OnProjectClosed);
        }

        public bool IsPageSourceEnabled
        {
            get => _isPageSourceEnabled;
            protected set => SetProperty(ref _isPageSourceEnabled, value);
        }

        public ItemsSourceProvider<TModel, TService> PageSource
        {
            get => _pageSource;
            // The handler is detached from the old source before the swap and attached to the new
            // one after it, so only the current source's sort or filter completions trigger
            // reselection. Assigning the same instance detaches and reattaches it once.
            set
            {
                if (_pageSource != null) _pageSource.SortOrFilterCompleted -= PageSourceOnSortCompleted;

                SetProperty(ref _pageSource, value);

                if (_pageSource != null) _pageSource.SortOrFilterCompleted += PageSourceOnSortCompleted;
            }
        }

        /// <summary>
        /// After a sort or filter reorders rows, the remembered object is looked up by id and
        /// reselected at its new index. With no remembered id, nothing happens.
        /// </summary>
        private void PageSourceOnSortCompleted(object sender, EventArgs e)
        {
            if (SelectedObjectId.HasValue) SelectRowByUniqueId(SelectedObjectId.Value);
        }

        /// <summary>
        /// Clears state in this order: page filters, search text (without triggering a refresh),
        /// grid column filters, then the subclass hook.
        /// </summary>
        private void OnProjectClosed(object arg)
        {
            PageSource?.PageFilters?.Clear();
            ClearFilterText();
            BaseGrid?.ClearAllFilters();
            OnProjectClosedOverride();
        }

        /// <summary>
        /// Uses SetProperty instead of the Filter setter, so change notification fires without
        /// ApplyFilter and no page refresh is requested.
        /// </summary>
        protected void ClearFilterText()
        {
            SetProperty(ref _filter, null, nameof(Filter));
        }

        protected virtual void OnProjectClosedOverride()
        {
        }

        public DelegateCommand AddCommand { get; }

        /// <summary>
        /// Id of the first loaded selected object. SelectedItemsChangedAsync sets it, and it is
        /// used to reselect the same object after sorts, filters and refreshes.
        /// </summary>
        protected Guid? SelectedObjectId { get; set; }

        /// <summary>
        /// Start index of the first range as enumerated, or -1 when nothing is selected. For
        /// example, ranges enumerated as 5–8 then 2 give 5.
        /// </summary>
        protected int SelectedIndex =>
            SelectedRanges != null && SelectedRanges.Count > 0 ? SelectedRanges.First().StartIndex : -1;

        public RangeCollection SelectedRanges { get; set; }

        public SelectionInfo DataGridSelectionInfo { get => _dataGridSelectionInfo;
            set => SetProperty(ref _dataGridSelectionInfo, value); }

        public bool IsKeyboardFocusWithin => BaseGrid?.IsKeyboardFocusWithin ?? false;

        public IBaseGrid BaseGrid { get; set; }

        public void SelectedItemsChanged(RangeCollection selectedItems)
        {
            // Ignored unless a store is open and this view has focus, so background views do not
            // overwrite the shared selection context.
            if (!IsStoreOpened() || !IsFocusedView) return;

            // Set before queuing so a pending selection is visible. The finally below clears it
            // even if loading throws.
            IsSelectionInProgress = true;

            _delayedSelectionInvoker.InvokeDelayed(async () =>
            {
                try
                {
                    // Rechecked inside the callback because the store or focus may have changed
                    // while the call was waiting.
                    if (!IsStoreOpened() || !IsFocusedView) return;

                    await SelectedItemsChangedAsync(selectedItems);
                }
                finally
                {
                    IsSelectionInProgress = false;
                }

                // Runs only after a completed load. An early return or an exception inside the try
                // skips command reevaluation.
                AppContextProvider.CurrentContext.ReevaluateGlobalCommands();
            });
        }

        public void RefreshView()
        {
            PageSource?.RequestRefresh();
        }

        /// <summary>
        /// Loads the models behind the selected ranges and publishes them. An empty or null
        /// selection clears SelectedObjectId and the selection context. A single loaded row is
        /// fetched by its UniqueId. Otherwise, ids for the ranges are resolved under the current
        /// page request and loaded in bulk, unless the count is rejected. For example, 3 rows with
        /// SupportMultiSelectUpdate false give NotSupported, load nothing, and publish an empty
        /// object list carrying that error state.
        /// </summary>
        protected virtual async Task SelectedItemsChangedAsync(RangeCollection selectedItems)
        {
            if (selectedItems == null || !selectedItems.Any())
            {
                SelectedObjectId = null;
                AppContextProvider.SelectionContext.Clear();
                return;
            }

            // When SupportsPropertyUpdateThroughPi is false, a non-empty selection leaves
            // SelectedObjectId and the selection context unchanged.
            if (!SupportsPropertyUpdateThroughPi) return;

            var singleSelectionIndex = selectedItems.GetSingleSelectionIndexOrDefault();
            // A single selected index whose grid item is not available yields null here, and the
            // selection falls through to the range-based lookup below.
            var selectedItemViewModel = singleSelectionIndex != -1 ? GetItemByIndex(singleSelectionIndex) : null;
            var selectedCount = selectedItems.SelectedItemsCount();
            var multiSelectErrorState = MultiSelectErrorState.None;

            // The NotSupported check comes first, so a count above
            // Constants.MultiSelectUpdateMaxCount on a view without multi-select reports
            // NotSupported rather than the limit error.
            if (!SupportMultiSelectUpdate && selectedCount > 1)
                multiSelectErrorState = MultiSelectErrorState.NotSupported;
            else if (selectedCount > Constants.MultiSelectUpdateMaxCount)
                multiSelectErrorState = MultiSelectErrorState.MoreThanAllowedLimit;

            IList<TModel> selectedObjects = Array.Empty<TModel>();
            if (selectedItemViewModel != null)
            {
                var model = await GetService().GetByIdAsync<TModel>(selectedItemViewModel.UniqueId).ConfigureAwait(true);
                if (model != null) selectedObjects = new[] { model };
            }
            else if (multiSelectErrorState == MultiSelectErrorState.None)
            {
                var ids = await GetService().GetIdsByRangeAsync<TModel>(PageSource.GetPageRequest(),
                    ConvertToDomainObject(selectedItems), false).ConfigureAwait(true);
                selectedObjects = await GetService().GetByIdsAsync<TModel>(ids).ToListAsync().ConfigureAwait(true);
            }

            // Remembers only the first object, which later reselection after sorts and refreshes
            // is keyed on.
            SelectedObjectId = selectedObjects.FirstOrDefault()?.UniqueId;

            var selectedObjectArgs =
               await PrepareSelectedObjectArgsAsync(selectedObjects.OfType<PropertyObject>().ToArray()).ConfigureAwait(true);
            selectedObjectArgs.PropertyDisplayOptions.MultiSelectErrorState = multiSelectErrorState;
            AppContextProvider.SelectionContext.Select(selectedObjectArgs);
        }

        /// <summary>
        /// Gets the item by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Grid view item</returns>
        protected GridViewItem GetItemByIndex(int index)
        {
            // Returns null when no grid is attached or the row's item is not a GridViewItem.
            return BaseGrid?.GetItemByIndex(index) as GridViewItem;
        }

        /// <summary>
        /// Determines whether any item is selected or not
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is any item selected]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsAnyItemSelected()
        {
            return SelectedIndex >= 0;
        }

        /// <summary>
        /// Gets the GridView's selected item
        /// </summary>
        /// <returns>Selected item</returns>
        protected GridViewItem GetSelectedGridViewItem()
        {
            var selectedIndex = SelectedIndex;
            return selectedIndex >= 0 ? GetItemByIndex(selectedIndex) : null;
        }

        /// <summary>
        /// Prefers the grid item at the first selected index and falls back to fetching the model
        /// by that index under the current page request. Returns null when no store is open or
        /// nothing is selected.
        /// </summary>
        protected async Task<TModel> GetSelectedModel()
        {
            if (!IsStoreOpened()) return default;

            var index = SelectedIndex;
            if (index < 0) return default;

            var gvItem = GetItemByIndex(index);
            if (gvItem != null) return gvItem.GetItem() as TModel;

            return await ((IPagedDataProviderService)GetService()).GetByIndexAsync<TModel>(PageSource.GetPageRequest(), index).ConfigureAwait(true);
        }

        protected async Task SelectRowByUniqueId(Guid id, int colIdxToSelect = -1, bool showInEditMode = false,
            string propertyFullName = null, ViewNavigationTrigger? viewNavigationTrigger = null)
        {
            if (!IsFocusedView) return;

            // An id that is not found clears the whole selection rather than leaving a stale row
            // selected.
            if (!await SelectRowIfExists(id, colIdxToSelect, showInEditMode, propertyFullName, viewNavigationTrigger).ConfigureAwait(true))
            {
                ClearSelection();
            }
        }

        /// <summary>
        /// Resolves the id to its row index under the page source's current sort and filter and,
        /// when found, writes a selection request. The return value tells callers whether the row
        /// exists. Edit mode is requested either explicitly or by a JumpToObject navigation.
        /// </summary>
        protected async Task<bool> SelectRowIfExists(Guid id, int colIdxToSelect = -1, bool showInEditMode = false,
            string propertyFullName = null, ViewNavigationTrigger? viewNavigationTrigger = null)
        {
            var indexToSelect = await PageSource.GetIndexByIdAsync(id).ConfigureAwait(true);
            if (indexToSelect.HasValue)
            {
                DataGridSelectionInfo = new SelectionInfo(indexToSelect.Value)
                {
                    ColIndex = colIdxToSelect,
                    EditEnable = showInEditMode || viewNavigationTrigger == ViewNavigationTrigger.JumpToObject,
                    PropertyFullName = propertyFullName,
                    ViewNavigationTrigger = viewNavigationTrigger
                };
            }

            return indexToSelect.HasValue;
        }

        /// <summary>
        /// Used as the post-refresh callback of ApplyFilter. The row is added only when the page
        /// source reports at least one item.
        /// </summary>
        protected void SelectFirstRow()
        {
            SelectedRanges.Clear();
            if (PageSource.EvaluatedCount > 0) SelectedRanges.Add(new Range(0));
        }

        /// <summary>
        /// Picks the row that takes the place of the deleted selection. The row after the highest
        /// selected index moves up by one for each deleted row, so it lands at highest + 1 - count,
        /// clamped to the last row. Example: ranges 3–4 (Count 2) and 7 (Count 1) give 8 - 3 = 5;
        /// with 5 remaining rows this is clamped to 4.
        /// </summary>
        protected async Task SelectRowOnDelete()
        {
            if (!IsFocusedView) return;

            var totalItemCount = await PageSource.GetCountAsync(PageSource.PageFilters).ConfigureAwait(true);
            // No rows remain, so the selection is cleared instead of computing an index.
            if (totalItemCount == 0)
            {
                ClearSelection();
                return;
            }

            // With nothing selected before the delete, the first row is selected.
            if (!SelectedRanges.Any())
            {
                SelectedRanges.Clear();
                SelectedRanges.Add(new Range(0));
                return;
            }

            var highestSelectedIndex = SelectedRanges.Select(x => Math.Max(x.StartIndex, x.EndIndex)).Max() + 1;
            var selectedItemCount = SelectedRanges.Sum(x => x.Count);
            var nextSelectedIndex = highestSelectedIndex - selectedItemCount;
            var actualSelectedIndex = nextSelectedIndex >= totalItemCount ? totalItemCount - 1: nextSelectedIndex;
 
            DataGridSelectionInfo = new SelectionInfo(actualSelectedIndex) {ColIndex = -1, EditEnable = false, PropertyFullName = null, ViewNavigationTrigger = null};
        }

        /// <summary>
        /// Passing null routes through SelectedItemsChanged, which clears SelectedObjectId and the
        /// selection context if the store is open and this view is focused.
        /// </summary>
        protected void ClearSelection()
        {
            SelectedRanges.Clear();
            SelectedItemsChanged(null);
        }

        /// <summary>
        /// The navigation target in DataGridSelectionInfo is handed over once and then cleared, so
        /// later selections of the same row do not navigate to that property again.
        /// </summary>
        protected virtual Task<SelectedObjectArgs> PrepareSelectedObjectArgsAsync(IList<PropertyObject> selectedObjects)
        {
            var selectedObjectArgs = new SelectedObjectArgs { SelectedObjects = selectedObjects };
            selectedObjectArgs.PropertyFullNameToNavigate = DataGridSelectionInfo?.PropertyFullName;

            if (DataGridSelectionInfo != null) DataGridSelectionInfo.PropertyFullName = null;

            return Task.FromResult(selectedObjectArgs);
        }

        /// <summary>
        /// Re-enables the page source before base activation runs.
        /// </summary>
        protected override void OnActivate()
        {
            IsPageSourceEnabled = true;
            base.OnActivate();
        }

        /// <summary>
        /// Only a closing deactivation drops the selection and disables the page source; a
        /// deactivation without close keeps both.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                ClearSelectedItems();
                IsPageSourceEnabled = false;
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Copies each range's start and end into a new collection. A null input returns null, and
        /// an empty collection returns an empty one.
        /// </summary>
        public static Domain.Core.Common.RangeCollection ConvertToDomainObject(RangeCollection rangeCollection)
        {
            if (rangeCollection == null)
                return null;

            var collection = new Domain.Core.Common.RangeCollection();
            foreach (var r in rangeCollection)
            {
                collection.Add(new Domain.Core.Common.Range(r.StartIndex, r.EndIndex));
            }

            return collection;
        }

        /// <summary>
        /// Virtual so subclasses can clear extra selection state. It leaves DataGridSelectionInfo
        /// and the selection context untouched.
        /// </summary>
        public virtual void ClearSelectedItems()
        {
            SelectedRanges?.Clear();
            SelectedObjectId = null;
        }

        public virtual string Filter
        {
            get
            {
                return _filter;
            }

            // Assigns the field directly so ApplyFilter reads the new value through the getter.
            // Change notification follows the refresh request.
            set
            {
                _filter = value;
                ApplyFilter();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Order matters: filters are rebuilt from the new text, selection indices from the old
        /// filter are dropped, then the refresh selects the first row once it completes.
        /// </summary>
        protected virtual void ApplyFilter()
        {
            InitFilters();
            ClearSelectedItems();
            PageSource.RequestRefresh(SelectFirstRow);
        }

        /// <summary>
        /// Resets the OR-condition flag and the additional filters, so only the trimmed search text
        /// remains. A null filter gives a null search text.
        /// </summary>
        protected virtual void InitFilters()
        {
            PageSource.UseOrConditionForFilters = null;
            PageSource.ClearAdditionalFilters();
            PageSource.SearchText = Filter?.Trim();
        }

        /// <summary>
        /// True when a change touches a property the page is sorted or filtered by, meaning row
        /// order or membership may have shifted. Names are compared by their last path segment, and
        /// any non-empty free-text filter counts Name as filtered.
        /// </summary>
        protected bool IsRefreshRequiredForSortFilters(ChangeInfoCollection changes)
        {
            if (changes == null || !changes.Any()) return false;

            var modifiedPropertyNames = GetModifiedPropertyNames(changes);

            if (!modifiedPropertyNames.Any()) return false;

            var propertyNamesUsedForSortOrFilter = new HashSet<string>();
            if (PageSource.SortDescriptions?.Any() == true)
                propertyNamesUsedForSortOrFilter.AddRange(PageSource.SortDescriptions.Select(x => x.PropertyName));

            if (PageSource.PageFilters?.Any() == true)
                propertyNamesUsedForSortOrFilter.AddRange(PageSource.PageFilters.Select(x => x.PropertyName));

            if (!string.IsNullOrEmpty(Filter))
                propertyNamesUsedForSortOrFilter.Add("Name");

            return propertyNamesUsedForSortOrFilter.Any() && modifiedPropertyNames.Intersect(propertyNamesUsedForSortOrFilter).Any();
        }

        /// <summary>
        /// Flattens every changed property path and keeps only the last dot-separated segment, so
        /// Address.Street and Street both become Street; duplicates collapse in the set.
        /// </summary>
        protected virtual HashSet<string> GetModifiedPropertyNames(ChangeInfoCollection changes)
        {
            return
                changes.SelectMany(x => x.Value).SelectMany(x => x.PropertyFullNames)
                    .Select(x => x.Split(new[] { '.' }).Last()).ToHashSet();
        }

        /// <summary>
        /// Navigation target stored for the next HandleSelection; SelectPendingSelectionIdIfAny
        /// consumes it once.
        /// </summary>
        protected NavigationObjectIdentifier PendingSelectionId { get; set; }

        /// <summary>
        /// Chooses the row to select after a data change, in priority order: a pending navigation
        /// target, then delete handling, then a newly added item, then the previously selected
        /// object, then the given id without focus.
        /// </summary>
        protected async Task HandleSelection(bool itemAdded, bool itemDeleted, Guid? idToSelect, bool hasKeyboardFocus)
        {
            if (await SelectPendingSelectionIdIfAny().ConfigureAwait(true))
                return;

            // Captured before the awaited selection calls below, which may change
            // SelectedObjectId.
            var selectedObjectId = SelectedObjectId;

            if (itemDeleted)
            {
                await SelectRowOnDelete().ConfigureAwait(true);
            }
            else if (itemAdded && idToSelect.HasValue)
            {
                await SelectRowByUniqueId(idToSelect.Value).ConfigureAwait(true);
            }
            else if (selectedObjectId.HasValue)
            {
                // Keyboard focus decides whether the row is reselected through a selection request
                // or only by changing SelectedRanges.
                await SelectRowAsync(selectedObjectId.Value, hasKeyboardFocus).ConfigureAwait(true);
            }
            else if (idToSelect.HasValue)
            {
                await SelectRowWithoutFocus(idToSelect.Value).ConfigureAwait(true);
            }
        }

        private Task SelectRowAsync(Guid id, bool setFocus)
        {
            return setFocus ? SelectRowByUniqueId(id) : SelectRowWithoutFocus(id);
        }

        /// <summary>
        /// Updates SelectedRanges directly instead of DataGridSelectionInfo, so no column, edit or
        /// focus request is sent. An id that is not found clears the selection.
        /// </summary>
        private async Task SelectRowWithoutFocus(Guid id)
        {
            if (!IsFocusedView) return;
            var indexToSelect = await PageSource.GetIndexByIdAsync(id).ConfigureAwait(true);
            if (indexToSelect.HasValue)
            {
                SelectedRanges.Clear();
                SelectedRanges.Add(indexToSelect.Value);
            }
            else
            {
                ClearSelection();
            }
        }

        /// <summary>
        /// Clears PendingSelectionId before awaiting, so it is used at most once even if the row no
        /// longer exists. Returns false when there is no pending id or the row is missing.
        /// </summary>
        protected async Task<bool> SelectPendingSelectionIdIfAny()
        {
            var pendingSelectionId = PendingSelectionId;
            if (pendingSelectionId != null)
            {
                PendingSelectionId = null;
                return await SelectRowIfExists(pendingSelectionId.UniqueId,
                    propertyFullName: pendingSelectionId.PropertyFullName).ConfigureAwait(true);
            }

            return false;
        }


        /// <summary>
        /// Patches loaded rows in place instead of refreshing. Changed ids are mapped to indices
        /// under the current page request, and full models with additional data are loaded. Each
        /// row present in the grid then gets the new object, refreshed language texts when a
        /// Language binding changed, and fresh validation items.
        /// </summary>
        private async Task UpdateGridViewItemModels(ObjectSelectionArg arg)
        {
            var indexes = await ((IPagedDataProviderService)GetService())
                .GetIndicesByIdsAsync<TModel>(PageSource.GetPageRequest(), arg.ChangedIds)
                .ToListAsync()
                .ConfigureAwait(true);

            // None of the changed objects lie in the current page view, so no models are loaded.
            if (!indexes.Any()) return;

            var models = await GetService().GetByIdsAsync<TModel>(arg.ChangedIds,
                    new GetOptions
                    {
                        IncludeAdditionalData = true
                    })
                .ToDictionaryAsync(x => x.UniqueId)
                .ConfigureAwait(true);

            foreach (var indexPair in indexes)
            {
                var selItem = GetItemByIndex(indexPair.Index);

                if (selItem != null && models.TryGetValue(indexPair.UniqueId, out var model))
                {
                    if (model is PropertyObject newPropertyObject)
                    {
                        if (arg.ChangeInfoCollection.ChangedBindingTypes.Contains(BindingType.Language))
                        {
                            await UpdateLanguageTextsAsync(newPropertyObject,
                                arg.ChangeInfoCollection.StoreInfo).ConfigureAwait(true);
                        }

                        selItem.UpdateItem(newPropertyObject);
                        await UpdateValidationAsync(selItem, arg.ChangeInfoCollection.StoreInfo).ConfigureAwait(true);
                    }
                }
            }
        }

        private Task UpdateLanguageTextsAsync(PropertyObject propertyObject,
            StoreInfo storeInfo)
        {
            return LanguageBindingUpdateHelper.UpdateBindingLanguageTextsAsync(propertyObject, UiServiceProvider.Resolve<IServiceClientFactory>(), storeInfo);
        }

        /// <summary>
        /// A null item is ignored. Otherwise, the item's validation items are replaced with those
        /// loaded for its id from the given store.
        /// </summary>
        protected async Task UpdateValidationAsync(GridViewItem item, StoreInfo storeInfo)
        {
            if (item == null)
                return;

            item.ValidationItems = await _validationDataProviderService
                .GetValidationDataByObjectIdAsync(item.UniqueId, storeInfo)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Entry point for store change notifications. Deletes always refresh and then pick a
        /// replacement row. Other changes first map changed ids to row indices, then either refresh
        /// and reselect, or patch rows in place when no refresh is needed. When no refresh is
        /// needed and no indices match, the selection is cleared.
        /// </summary>
        protected override async Task SelectObjectsOverrideAsync(ObjectSelectionArg selectionArg,
            CancellationToken cancellationToken = default)
        {
            if (!IsFocusedView || selectionArg == null) return;

            if (selectionArg.ChangeType == ChangeType.Delete)
            {
                PageSource.RequestRefresh(() => { SelectRowOnDelete(); });
                return;
            }

            var indexes = await ((IPagedDataProviderService)GetService()).GetIndicesByIdsAsync<TModel>(PageSource.GetPageRequest(),
                selectionArg.ChangedIds, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(true);

            if (IsRefreshRequired(selectionArg))
            {
                RefreshEditorAndSelectRows(selectionArg, indexes);
            }
            else
            {
                if (!indexes.Any())
                {
                    ClearSelection();
                    return;
                }

                await UpdateGridViewItemModels(selectionArg).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Any single condition forces a refresh: an explicit request, an add, a non-first
        /// execution, a watched property name, or a change to a sort or filter property.
        /// </summary>
        private bool IsRefreshRequired(ObjectSelectionArg selectionArg)
        {
            return selectionArg.AlwaysRefresh ||
                   selectionArg.ChangeType == ChangeType.Add ||
                   !selectionArg.IsFirstTimeExecution ||
                   PropertyChangesRequireRefresh.Any(selectionArg.PropertyNames.Contains) ||
                   IsRefreshRequiredForSortFilters(selectionArg.ChangeInfoCollection);
        }

        /// <summary>
        /// The indices are computed before the refresh and used after it completes. The callback
        /// rechecks focus because the view may have lost it in the meantime.
        /// </summary>
        private void RefreshEditorAndSelectRows(ObjectSelectionArg selectionArg,
            IReadOnlyCollection<IndexIdPair> indexes)
        {
            PageSource.RequestRefresh(() =>
            {
                if (!IsFocusedView) return;

                if (!indexes.Any())
                {
                    ClearSelection();
                    return;
                }

                if (ShouldRetainPreviousSelection(selectionArg))
                {
                    // Reissues the current ranges, asking for focus only on repeat executions.
                    DataGridSelectionInfo = new SelectionInfo(SelectedRanges)
                    {
                        ShouldFocus = !selectionArg.IsFirstTimeExecution
                    };
                }
                else
                {
                    // On repeat executions, the column of the first changed property is targeted;
                    // otherwise, -1 leaves the column unspecified, as elsewhere in this class.
                    var colIndex = !selectionArg.IsFirstTimeExecution && selectionArg.PropertyNames.Count > 0
                        ? BaseGrid.GetColumnIndex(selectionArg.PropertyNames.First())
                        : -1;

                    DataGridSelectionInfo = new SelectionInfo(indexes.Select(x => x.Index)) {ColIndex = colIndex};
                }
            });
        }

        /// <summary>
        /// Keeps the current selection only for a first-time mixed change with no adds or deletes
        /// and no forced refresh.
        /// </summary>
        private static bool ShouldRetainPreviousSelection(ObjectSelectionArg selectionArg)
        {
            return selectionArg.AlwaysRefresh.IsFalse() &&
                   selectionArg.ChangeType == ChangeType.Mixed &&
                   selectionArg.IsFirstTimeExecution &&
                   selectionArg.ChangeInfoCollection.GetChanges(ChangeType.Add) == null &&
                   selectionArg.ChangeInfoCollection.GetChanges(ChangeType.Delete) == null;
        }

        /// <summary>
        /// True when the number of stored models whose UniqueId is in ids equals the list's length.
        /// An empty list counts zero and returns true.
        /// </summary>
        protected override async Task<bool> DoesObjectsExistOverrideAsync(ObjectType objectType, IList<Guid> ids)
        {
            int count = await ((IPagedDataProviderService)GetService())
                .GetCountAsync<TModel>(x => ids.Contains(x.UniqueId))
                .ConfigureAwait(true);
            return count == ids.Count;
        }
    }
}
