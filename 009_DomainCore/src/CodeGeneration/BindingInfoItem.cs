/*
 * Pairs a target and a source binding point with a binding mode whose Lua default is OneWay.
 */
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    public class BindingInfoItem
    {
        public BindingPointItem Target { get; set; }

        public BindingPointItem Source { get; set; }

        [LuaOutput(DefaultValue = "OneWay", EmitDefaultOptions = EmitDefaultOptions.Never)]
        public string Mode { get; set; }
    }
}
