// Stand-in for Prism's IContainerProvider: the built container a host hands to IModule.OnInitialized. The callers
// resolve nothing through it, so it has no members.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
    }
}
