/*
 * Adds a settable string Name to the base entity contract.
 */
namespace Domain.Core.Internals
{
    public interface INamedEntity : IEntity
    {
        string Name { get; set; }
    }
}
