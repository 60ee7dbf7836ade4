namespace Domain.Core.Common
{
    /// <summary>
    /// A collection that can be frozen: once frozen it rejects any further change of its items.
    /// </summary>
    public interface IFreezableCollection : IFreezable
    {
    }
}
