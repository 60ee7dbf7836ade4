/*
 * Lets a caller reserve room before adding a known number of items, passed as an additional count.
 */
namespace Domain.Core.Common
{
    public interface ICanConfigureCapacity
    {
        void EnsureCapacity(int additionalCount);
    }
}
