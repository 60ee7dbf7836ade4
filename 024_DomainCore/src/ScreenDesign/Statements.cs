using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Let structure of screen behavior as such for example; between lines for operation is 'and'\
    ///     - (if: condition)
    ///     - (do: then
    ///     - (method) or
    ///     - (method))
    ///     - (while: condition)
    /// </summary>
    public class Statements
    {
        /// <summary>
        ///     Gets or sets the condition.
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public Condition? Condition { get; set; }

        /// <summary>
        ///     Gets a collection of operations.
        /// </summary>
        public IList<object> Operations { get; } = new List<object>();
    }
}
