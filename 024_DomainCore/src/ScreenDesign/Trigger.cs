using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Start event
    /// </summary>
    public class Trigger
    {
        /// <summary>
        /// Start event name
        /// </summary>
        public string? Event { get; set; }

        /// <summary>
        /// Event associated to UI object
        /// </summary>
        public IList<string>? Object { get; set; }

        /// <summary>
        /// Enables operation log push notification on screen navigation.
        /// </summary>
        [LuaOutput(DefaultValue = false, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public bool OperationLogTarget { get; set; } = true;
    }
}
