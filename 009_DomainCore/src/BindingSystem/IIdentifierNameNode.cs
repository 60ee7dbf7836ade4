namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents identifier name nodes in expression.
    /// </summary>
    public interface IIdentifierNameNode
    {
    }
}
