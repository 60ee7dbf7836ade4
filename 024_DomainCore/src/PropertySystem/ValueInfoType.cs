using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Tells how a property value is produced: a constant entered directly, a data binding to
    /// another property, or a script expression.
    /// </summary>
    public enum ValueInfoType
    {
        Constant, //     Constant type     - anything except for script object and data binding, where you can enter something directly and the value itself produced (like an RGB, numeric, or Boolean constants)
        Property, //     Data binding         - special type of wiring, which connects the value of one property with another (like Touch Area object behind Push Button)
        Expression, //     Script object         - where you can use values passed as input and produce an output (data actions script blocks)
        DefaultValue,
        None,
        Value
    }
}
