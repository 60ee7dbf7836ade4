// Stand-in for Prism's IContainerRegistry: the container a host hands to IModule.RegisterTypes. The callers
// register nothing through it, so it has no members.
namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }
}
