using Bellero.Core;
using Bellero.Core.ViewManagement;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// Shows the shell's global views: the main window's properties pane opens when asked for.
    /// </summary>
    public sealed class GlobalViewNavigationService : BindableBase, IGlobalViewNavigationService
    {
        private bool _isPropertiesVisible = true;

        public bool IsPropertiesVisible
        {
            get => _isPropertiesVisible;
            set => SetProperty(ref _isPropertiesVisible, value);
        }

        public void ShowGlobalView(GlobalView globalView)
        {
            if (globalView == GlobalView.Properties)
            {
                IsPropertiesVisible = true;
            }
        }
    }
}
