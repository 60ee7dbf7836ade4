using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Scripting event, trigger and operation
    /// </summary>
    public class Script
    {
        /// <summary>
        ///     Name of the event
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        ///     Gets the type of event.
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        ///     Gets or sets the event.
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public string? Event { get; set; }

        /// <summary>
        ///     Gets the time to keep.
        /// </summary>
        [LuaOutput(DefaultValue = 0, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public long KeepTime { get; set; }

        /// <summary>
        ///     Gets or sets the start event.
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public Trigger? StartEvent { get; set; }

        /// <summary>
        ///     Gets or sets the stop event.
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public Trigger? StopEvent { get; set; }

        /// <summary>
        ///     Gets the target applied.
        /// </summary>
        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.IgnoreDefault)]
        public Dictionary<string, IList<string>>? Target { get; set; }

        /// <summary>
        ///     Gets a value indicating whether on.
        /// </summary>
        public bool On { get; set; }

        /// <summary>
        ///     Gets a value indicating whether off.
        /// </summary>
        public bool Off { get; set; }
    }
}
