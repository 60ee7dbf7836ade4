/*
 * Bit-flag categories that combine with |; for example, Basic | Settings = 2 + 16 = 18.
 */
using System;

namespace Domain.Core.PropertySystem
{
    [Flags]
    public enum SecondLevelCategory
    {
        None = 0,
        Text = 1,
        Basic = 1 << 1,
        Options = 1 << 2,
        Settings = 1 << 4,
        DataAccess = 1 << 5,
        Touch = 1 << 6,
        Detail = 1 << 8,
        SizeAndLocation = 1 << 9
    }
}
