/*
 * Marks a type as tied to a StoreInfo, which it exposes read-only.
 */
namespace Domain.Core.Common
{
    public interface IStoreAssociated
    {
        StoreInfo StoreInfo { get; }
    }
}
