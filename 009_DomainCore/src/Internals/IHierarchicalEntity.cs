/*
 * Models parent and child entities: a nullable ParentId, a typed Parent, and a Children list that
 * can be read but not set.
 */
namespace Domain.Core.Internals
{
    public interface IHierarchicalEntity
    {
        Guid? ParentId { get; set; }
    }

    public interface IHierarchicalEntity<TEntity> : IHierarchicalEntity, IEntity
        where TEntity : IEntity
    {
        TEntity Parent { get; set; }

        IList<TEntity> Children { get; }
    }
}
