using System;
using System.Windows;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;

namespace Bellero.Core.ViewManagement
{
    /// <summary>
    /// A module's controller of its views: it publishes the composition keys other modules may use
    /// and shows the module's views when the module starts. CreateViewInfo builds the view and view
    /// model a key names from the UI container.
    /// </summary>
    public abstract class ScreenControllerBase
    {
        public abstract void StoreViewCompositionKeysForSharing();

        public abstract void ShowApplicationViews();

        /// <summary>
        /// Resolves the view and the view model by the key's registration names and makes the view
        /// model the view's data context.
        /// </summary>
        public static ViewInfo CreateViewInfo(ViewCompositionKey viewCompositionKey, IUIServiceProvider uiServiceProvider)
        {
            if (viewCompositionKey == null)
            {
                throw new ArgumentNullException(nameof(viewCompositionKey));
            }

            if (uiServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(uiServiceProvider));
            }

            var viewModel = uiServiceProvider.Resolve<object>(viewCompositionKey.ViewModelKey);
            var view = uiServiceProvider.Resolve<object>(viewCompositionKey.ViewKey);
            if (view is FrameworkElement frameworkElement)
            {
                frameworkElement.DataContext = viewModel;
            }

            return new ViewInfo(viewCompositionKey, view, viewModel, (viewModel as IStoreAssociated)?.StoreInfo ?? AppContextProvider.CurrentContext?.CurrentStoreInfo);
        }
    }
}
