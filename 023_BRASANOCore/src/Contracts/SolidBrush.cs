using System;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents solid brush.
    /// </summary>
    /// <seealso cref="BRASANO.Core.Contracts.BRASANOBrush" />
    public class SolidBrush : BRASANOBrush
    {
        /// <summary>
        /// This field is reserved for interoperability with scripts only.
        /// </summary>
        int _value;

        /// <summary>
        /// This field is reserved for interoperability with scripts only.
        /// </summary>
        byte _transparency;

        /// <summary>
        /// Gets the foreground brush.
        /// </summary>
        /// <value>The fore brush.</value>
        public override Brush ForeBrush
        {
            // The brush is built once on first read and cached in the base; later reads return the
            // same instance.
            get { return base.ForeBrush ?? (base.ForeBrush = CreateForeBrush()); }
        }

        /// <summary>
        /// Gets the pattern of the foreground brush.
        /// </summary>
        /// <value>The fore pattern.</value>
        public override DashStyle ForePattern
        {
            // A solid brush has no dash pattern, so both patterns are always solid.
            get { return DashStyles.Solid; }
        }

        /// <summary>
        /// Gets the background brush.
        /// </summary>
        /// <value>The back brush.</value>
        public override Brush BackBrush
        {
            // Background and foreground share one brush, so both sides fill with the same color.
            get { return ForeBrush; }
        }

        /// <summary>
        /// Gets the pattern of the background brush.
        /// </summary>
        /// <value>The back pattern.</value>
        public override DashStyle BackPattern
        {
            get { return DashStyles.Solid; }
        }

        /// <summary>
        /// Gets or sets the BGR color value.
        /// </summary>
        /// <value>The color.</value>
        public int Value
        {
            get { return _value; }
            // Changes report "BackBrush" as the changed property, since BackBrush is the ForeBrush
            // that this value feeds.
            set { SetProperty(ref _value, value, "BackBrush"); }
        }

        /// <summary>
        /// Gets or sets the transparency from 0(fully transparent) to 255(fully opaque).
        /// </summary>
        /// <value>The transparency.</value>
        public byte Transparency
        {
            get { return _transparency; }
            // Transparency becomes the alpha channel of the built color, so 0 draws nothing and
            // 255 draws fully opaque.
            set { SetProperty(ref _transparency, value, "BackBrush"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidBrush" /> class.
        /// </summary>
        public SolidBrush()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidBrush"/> class.
        /// </summary>
        /// <param name="color">The BGR color value.</param>
        public SolidBrush(int color) : this()
        {
            // Goes through the property setter so the change notification is raised.
            Value = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidBrush"/> class.
        /// </summary>
        /// <param name="color">The BGR color value.</param>
        /// <param name="transparency">The transparency.</param>
        public SolidBrush(int color, byte transparency) : this(color)
        {
            // Set after the color so both values are in place before any brush is created.
            Transparency = transparency;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolidBrush" /> class.
        /// </summary>
        /// <param name="color">The color.</param>
        public SolidBrush(Color color) : this(BitConverter.ToInt32(new[] { color.B, color.G, color.R, (byte) 0x00 }, 0), color.A)
        {
        }

        /// <summary>
        /// Creates the fore brush.
        /// </summary>
        /// <returns>Brush.</returns>
        private Brush CreateForeBrush()
        {
            // The value is read as little-endian bytes in BGR order: byte 0 is blue, byte 1 green,
            // byte 2 red. For example, 0x0000FF gives bytes FF,00,00 and so pure red.
            var colorBytes = BitConverter.GetBytes(Value);
            var brush = Color.FromArgb(Transparency, colorBytes[2], colorBytes[1], colorBytes[0]).ConvertToBrush();

            // Freezing lets the cached brush be shared across threads and skips change tracking.
            FreezeIfRequired(brush);

            return brush;
        }
    }
}
