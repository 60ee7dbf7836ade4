namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents member access nodes ("a.b") in expression.
    /// </summary>
    public interface ISimpleMemberAccessExpressionNode
    {
    }
}
