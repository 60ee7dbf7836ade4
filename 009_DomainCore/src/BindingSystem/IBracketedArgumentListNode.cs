namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents bracketed argument list nodes (the "[...]" of an element access) in expression.
    /// </summary>
    public interface IBracketedArgumentListNode
    {
    }
}
