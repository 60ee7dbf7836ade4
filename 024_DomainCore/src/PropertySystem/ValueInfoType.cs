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
        // Other names the code gives the constant kind (a value standing as written, with no property or expression to
        // resolve): the device-address reader writes DefaultValue, the condition evaluator and validators read Value, the
        // type definition store skips None.
        DefaultValue = Constant,
        None = Constant,
        Value = Constant
    }
}
