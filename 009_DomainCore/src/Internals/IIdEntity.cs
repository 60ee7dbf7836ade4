/*
 * Adds a settable long Id alongside the entity's Guid UniqueId.
 */
namespace Domain.Core.Internals
{
    public interface IIdEntity : IEntity
    {
        long Id { get; set; }
    }
}
