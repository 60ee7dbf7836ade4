using Bellero.UI.Shared.Common;
using Prism.Ioc;

namespace Bellero.Start
{
    /// <summary>
    /// The container the modules are handed: the UI container (the modules register through UIServiceProvider).
    /// </summary>
    public sealed class ModuleContainer : IContainerRegistry, IContainerProvider
    {
        public ModuleContainer(IUIServiceProvider uiServiceProvider)
        {
            UIServiceProvider = uiServiceProvider;
        }

        public IUIServiceProvider UIServiceProvider { get; }
    }
}
