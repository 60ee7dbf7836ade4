using System;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// This class contains the enums used for currently implemented features in search and Express device setting
    /// </summary>
    public class Enums
    {
        public enum AddressingMode
        {
            ZeroBased = 0,
            /// <summary>
            /// The numeric values are used directly as the lowest allowed address when shifting
            /// frames.
            /// </summary>
            OneBased = 1
        }

        /// <summary>
        /// This is a flags enum, so ports can be combined, for example COM | Ethernet = 0x3.
        /// </summary>
        [Flags]
        public enum PortType
        {
            None = 0x0,
            COM = 0x1,
            Ethernet = 0x2,
            USB = 0x4,
            Profibus = 0x8,
            CanOpen = 0x10
        }

        public enum SearchType
        {
            Contains,
            ExactMatch,
            OR,
            AND
        }
    }
}
