/*
 * Holds a color with an optional palette index, where -1 means a direct RGB color, plus settable
 * flags for ID display and an intermediate state. Equality and hashing follow the index when there
 * is one and the color otherwise.
 */
using System;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    public class ColorElement
    {
        public ColorElement() : this(default)
        {
        }

        public ColorElement(Color color) : this(color, -1)
        {
        }

        public ColorElement(Color color, int index)
        {
            _color = color;
            ColorIndex = index;
            UseColorId = false;
        }

        #region Properties

        public byte A => Color.A;
        public Color Color => _color;
        public int ColorIndex { get; }
        public bool IsIndirect => ColorIndex != -1;
        public bool UseColorId { get; set; }
        /// <summary>
        /// Returns the palette index for indirect colors and the packed 0xRRGGBB value otherwise,
        /// e.g. R=0x11, G=0x22, B=0x33 gives 1122867.
        /// </summary>
        public int Value => IsIndirect ? ColorIndex : Color.ToValue();
        public bool IsIntermediate { get; set; }

        #endregion

        #region Private Fields

        private readonly Color _color;

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies only the color and index; UseColorId and IsIntermediate start again at false.
        /// </summary>
        public ColorElement Clone()
        {
            return new ColorElement(_color, ColorIndex);
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// UseColorId and IsIntermediate take no part in equality, and an indirect element never
        /// equals a direct one, even when both have the same Color.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ColorElement ce))
            {
                return false;
            }

            if (IsIndirect != ce.IsIndirect)
            {
                return false;
            }

            return IsIndirect ? ColorIndex == ce.ColorIndex : Color == ce.Color;
        }

        public override int GetHashCode()
        {
            return IsIndirect ? ColorIndex.GetHashCode() : Color.GetHashCode();
        }

        public override string ToString()
        {
            var type = IsIndirect ? "ID" : "RGB";

            if (IsIntermediate)
            {
                // Intermediate elements show a single space, whatever their value.
                return " ";
            }

            // Color.ToString gives "#AARRGGBB", and dropping three characters leaves RRGGBB, e.g.
            // "RGB : 112233".
            var value = IsIndirect ? ColorIndex.ToString() : Color.ToString().Substring(3);

            return $"{type} : {value}";
        }

        #endregion
    }
}
