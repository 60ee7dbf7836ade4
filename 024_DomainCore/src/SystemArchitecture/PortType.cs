/*
 * Bit flags, so ports combine: COM | USB gives 5, and None is 0.
 */
using System;

namespace Domain.Core.SystemArchitecture
{
	[Flags]
    public enum PortType
    {
        None = 0,
        COM = 1,
        Ethernet = 2,
        USB = 4,
        Profibus = 8,
        CanOpen = 16,
        ComPort = 32,
        Serial = 64,
        UsbPort = 128
    }
}
