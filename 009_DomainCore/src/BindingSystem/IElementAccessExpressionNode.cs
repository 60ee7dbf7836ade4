namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents index/element access nodes in expression.
    /// </summary>
    public interface IElementAccessExpressionNode
    {
        /// <summary>
        /// Specifies whether to show assignment symbol of leading '='. For code generation.
        /// </summary>
        bool IsDefault { get; set; }
    }
}
