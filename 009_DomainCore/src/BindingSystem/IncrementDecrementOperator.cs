namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// <para>Defines value source operators for IncrementDecrement expression type.</para>
    /// </summary>
    public enum IncrementDecrementOperator
    {
        /// <summary>
        /// Pre increment (++v) lexeme.
        /// </summary>
        PreIncrement,

        /// <summary>
        /// Pre decrement (--v) lexeme.
        /// </summary>
        PreDecrement,

        /// <summary>
        /// Post increment (v++) lexeme.
        /// </summary>
        PostIncrement,

        /// <summary>
        /// Post decrement (v--) lexeme.
        /// </summary>
        PostDecrement,
    }
}
