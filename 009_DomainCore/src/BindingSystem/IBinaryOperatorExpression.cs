namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents binary operator nodes ("a + b", "a.b", "a = b") in expression.
    /// </summary>
    public interface IBinaryOperatorExpression
    {
    }
}
