using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a <see cref="ObjectType.SystemNumericKeypad"/> in an UI design.
    /// </summary>
    public class SystemNumericKeypad : PropertyObject
    {
        /// <summary>
        /// There is a single system keypad, so its name is fixed to the type name.
        /// </summary>
        internal SystemNumericKeypad() :
            base(ObjectType.SystemNumericKeypad,
                null,
                nameof(SystemNumericKeypad))
        {
        }
    }
}
