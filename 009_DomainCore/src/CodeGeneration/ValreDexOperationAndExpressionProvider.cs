using System.Collections.Generic;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a system TriggerOperation and Expression provider.
    /// </summary>
    internal interface ValreDexOperationAndExpressionProvider
    {
        /// <summary>
        /// Gets the system operations.
        /// </summary>
        /// <returns>A list of system operations.</returns>
        IList<TriggerOperation> GetSystemOperations();

        /// <summary>
        /// Gets the system expressions.
        /// </summary>
        /// <returns>A list of system expressions.</returns>
        IList<Expression> GetSystemExpressions();
    }
}
