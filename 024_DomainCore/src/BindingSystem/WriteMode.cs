/*
 * Bit flags for how a value is written; members combine with the | operator.
 */
using System;

namespace Domain.Core.BindingSystem
{
    [Flags]
    public enum WriteMode
    {
        None = 0x00, 
        Constant = 0x01,  // Assign constant value
        Binding = 0x02,   // Write back to binding source
        /// <summary>
        /// All is 0x03, which is only Constant | Binding; the bits from 4 upward are not part of
        /// it.
        /// </summary>
        All   = 0x03,
        Actual = 4,
        Disabled = 8,
        FeedbackZone = 16,
        LocalAndLocalReadOnlyBindable = 32,
        LocalBindable = 64,
        NotApplicable = 128,
        Set = 256
    }
}
