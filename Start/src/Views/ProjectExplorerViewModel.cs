using Bellero.Core.ExplorerManagement;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The explorer of the open project: its screens. Selecting items shows their properties; a click opens the screen
    /// in the screen editor (through the navigation event the explorer publishes).
    /// </summary>
    public sealed class ProjectExplorerViewModel : ExplorerItemViewModelManagerBase
    {
        public ProjectExplorerViewModel(IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
        {
            Screens = new ScreensExplorerItemViewModel(uiServiceProvider);
            ExplorerItemViewModels.Add(Screens);
        }

        public override string Id => "ProjectExplorer";

        public override string DisplayName => "Explorer";

        public ScreensExplorerItemViewModel Screens { get; }

        public override StoreInfo StoreInfo => ProjectStore.Current;

        protected override void OnSelectedObjectChanged(ExplorerItemBase explorerItemBase)
        {
            base.OnSelectedObjectChanged(explorerItemBase);
            LoadProperties();
        }
    }
}
