using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Operation of an object property
    /// </summary>
    public class Operation
    {
        /// <summary>
        ///     Gets or sets the object name.
        /// </summary>
        public IList<string>? Object { get; set; }

        /// <summary>
        ///     Gets or sets the object property method.
        /// </summary>
        public Method? Method { get; set; }
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public string? OperationType { get; set; }
    }
}
