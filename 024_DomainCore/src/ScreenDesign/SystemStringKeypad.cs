/*
 * Models the system string keypad as a PropertyObject of type SystemStringKeypad, without a
 * subtype.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a <see cref="ObjectType.SystemStringKeypad"/>.
    /// </summary>
    public class SystemStringKeypad : PropertyObject
    {
        /// <summary>
        /// Each instance takes its class name as its name.
        /// </summary>
        internal SystemStringKeypad() :
            base(ObjectType.SystemStringKeypad,
                null,
                nameof(SystemStringKeypad))
        {
        }
    }
}
