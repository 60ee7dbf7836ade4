/*
 * One end of a binding: an object path, a property path of mixed segments, and an optional mode.
 */
using System.Collections.Generic;

using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    public class BindingPointItem
    {
        public IList<string> Object { get; set; }

        public IList<object> Property { get; set; }

        [LuaOutput(DefaultValue = null, EmitDefaultOptions = EmitDefaultOptions.Never)]
        public string Mode { get; set; }
    }
}
