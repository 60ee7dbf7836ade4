/*
 * Category flags. No member uses the value 8: Shape is 16 and Settings is 32.
 */
using System;

namespace Domain.Core.PropertySystem;

[Flags]
public enum FirstLevelCategory
{
    None = 0b00000000,

    Basic = 0b00000001,

    Function = 0b00000010,

    Advanced = 0b00000100,

    Shape = 0b_10000,
    Settings = 32
}
