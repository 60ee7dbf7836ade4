using System.Collections.Generic;
using System.ComponentModel;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Method with value of screen property
    /// </summary>
    public class Method
    {
        /// <summary>
        /// Name of the object.
        /// </summary>
        public string? Name { get; set; }

        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public IList<string>? Property { get; set; }

        /// <summary>
        /// Gets or sets the value or object name
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public object? Value { get; set; }

        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public string? OperationType { get; internal set; }

    }
}
