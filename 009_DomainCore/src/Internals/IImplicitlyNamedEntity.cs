namespace Domain.Core.Internals
{
    /// <summary>
    /// Entity whose name is not chosen by the user but follows from its other values (an alarm's
    /// group, variable and type; a logging record's variable). It is not an <see cref="INamedEntity"/>,
    /// so the repository base runs no name lookups or name-clash checks on it.
    /// </summary>
    public interface IImplicitlyNamedEntity : IEntity
    {
    }
}
