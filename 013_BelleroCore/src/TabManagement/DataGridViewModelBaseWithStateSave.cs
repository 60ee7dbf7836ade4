/*
 * Data grid view model base that keeps its state across tab switches. Filters are set up on
 * initialize and on the first real activation. Selection is cleared on close, and user
 * notifications either reset or restore the grid selection.
 */
namespace Bellero.Core.TabManagement
{
    using System;
    using System.Threading.Tasks;
    using Bellero.UI.Shared.Common;
    using Core.Controls;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;

    public abstract class DataGridViewModelBaseWithStateSave<TModel, TService> : DataGridViewModelBase<TModel, TService>
        where TModel : class, IUniqueModel
        where TService : class, IPagedDataProviderService
    {
        protected DataGridViewModelBaseWithStateSave(IUIServiceProvider uiServiceProvider)
            : base(uiServiceProvider)
        { }        

        public override async void OnUserActivatedNotification()
        {
            // With no rows left under the current filters the shared selection is cleared;
            // otherwise the stored ranges are reapplied without taking focus.
            if (await PageSource.GetCountAsync(PageSource.GetPageRequest().Filters).ConfigureAwait(true) == 0)
            {
                AppContextProvider.SelectionContext.Clear();
            }
            else
            {
                DataGridSelectionInfo = new SelectionInfo(SelectedRanges) { ShouldFocus = false };
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            InitFilters();
        }

        protected override void OnActivate()
        {
            // Later activations return here, so filters and paging are not rebuilt and the grid
            // keeps its state.
            if (IsActivatedAtleastOnce)
            {
                return;
            }

            if (!IsStoreOpened())
            {
                return;
            }
            base.OnActivate();

            // The refresh is skipped when there is no page source or the grid is already visible.
            if (PageSource is null || IsVisible)
            {
                return;
            }

            InitFilters();

            PageSource.RequestRefresh();
        }


        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Only a closing deactivation forgets the selected object; a plain tab switch
                // keeps it.
                SelectedObjectId = null;
            }
            base.OnDeactivate(close);
        }
    }
}
