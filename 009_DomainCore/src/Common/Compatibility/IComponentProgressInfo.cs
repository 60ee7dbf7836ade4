/*
 * Exposes a read-only string key that names a component's progress entry.
 */
namespace Domain.Core.Common.Compatibility
{
    public interface IComponentProgressInfo
    {
        string ProgressKey { get; }
    }
}
