// Stand-in for Prism's IModule: a module of the application that a host first lets register its types, then
// starts once the container is built.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}
