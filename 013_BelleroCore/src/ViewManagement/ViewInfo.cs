using Domain.Core.Common;

namespace Bellero.Core.ViewManagement
{
    /// <summary>
    /// A view and its view model created for one composition key, with the store the view model
    /// works on.
    /// </summary>
    public class ViewInfo
    {
        public ViewInfo(ViewCompositionKey viewCompositionKey, object view, object viewModel, StoreInfo storeInfo = null)
        {
            ViewCompositionKey = viewCompositionKey;
            View = view;
            ViewModel = viewModel;
            StoreInfo = storeInfo;
        }

        public ViewCompositionKey ViewCompositionKey { get; }

        public object View { get; }

        public object ViewModel { get; }

        public StoreInfo StoreInfo { get; set; }
    }
}
