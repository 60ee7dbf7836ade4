/*
 * Bit flags for what can be done with a graphic object; the last three members are aliases of
 * earlier bits.
 */
using System;

namespace Domain.Core.ScreenDesign
{
    [Flags]
    public enum GraphicObjectEditOption
    {
        None = 0,
        IsRotatable = 1 << 0,
        IsMovable = 1 << 1,
        IsResizable = 1 << 2,
        IsVisible = 1 << 3,
        IsSystem = 1 << 4,
        CanUserAddChildren = 1 << 5,
        ArePropertiesEditable = 1 << 6,
        IsRemovable = 1 << 7,
        /// <summary>
        /// Default is 1+2+4+8+32+64+128 = 239, which leaves out IsSystem (16) and CanDragOver
        /// (256).
        /// </summary>
        Default = IsRotatable | IsMovable | IsResizable | IsVisible | CanUserAddChildren | ArePropertiesEditable | IsRemovable,
        CanDragOver = 1 << 8,
        /// <summary>
        /// CanEditProperties, CanMove and CanResize reuse the bits of ArePropertiesEditable (64),
        /// IsMovable (2) and IsResizable (4), so each pair is equal.
        /// </summary>
        CanEditProperties = ArePropertiesEditable,
        CanMove = IsMovable,
        CanResize = IsResizable
    }
}
