namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Represents invocation information
    /// </summary>
    /// <remarks>
    /// * For KE internal use only.
    /// </remarks>
    public interface IInvocationExpression
    {
        /// <summary>
        /// Name of the invocation target member.
        /// </summary>
        string Name
        {
            // Name holds only the member name; the expression that reaches the target is kept
            // apart in Expression.
            get;
            set;
        }

        /// <summary>
        /// Expression that accesses the invocation target.
        /// </summary>
        string Expression
        {
            get;
            set;
        }

        /// <summary>
        /// Number of invocation parameters.
        /// </summary>
        int ParameterCount
        {
            get;
            set;
        }
    }
}
