/*
 * Lets an object be frozen, with IsFrozen reporting its state.
 */
namespace Domain.Core.Common
{
    public interface IFreezable
    {
        bool IsFrozen { get; }
        void Freeze();
    }
}
