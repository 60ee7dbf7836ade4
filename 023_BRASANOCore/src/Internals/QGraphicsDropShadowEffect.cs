/*
 * Builds a WPF DropShadowEffect from shadow properties and reuses that one effect on every later
 * call. A preset from 0 to 8 picks a left, center or right column and a top, center or bottom row,
 * and the horizontal and vertical thickness turn that choice into an x and y offset. SetOffset
 * converts the offset into the direction and depth WPF expects, rotated by offsetAngle, and
 * SetColor replaces the default black at half opacity when a solid brush is given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;
using ValueTupleShadowAlignment = System.ValueTuple<int, int>;

namespace BRASANO.Core.Internals
{
    public class QGraphicsDropShadowEffect
    {
        private const int AlignLeft = 1;
        private const int AlignRight = 2;
        private const int AlignHorizontalCenter = 4;
        private const int AlignTop = 32;
        private const int AlignBottom = 64;
        private const int AlignVerticalCenter = 128;

        /// <summary>
        /// Presets run column by column: 0 to 2 left, 3 to 5 center, 6 to 8 right, each in the
        /// order top, center, bottom.
        /// </summary>
        private static readonly Dictionary<int, ValueTupleShadowAlignment> _shadowPresetAlignmentMap = 
            new Dictionary
            <int, ValueTupleShadowAlignment>
        {
            { 0, new ValueTupleShadowAlignment(AlignLeft, AlignTop)},
            { 1, new ValueTupleShadowAlignment(AlignLeft, AlignVerticalCenter)},
            { 2, new ValueTupleShadowAlignment(AlignLeft, AlignBottom)},
            { 3, new ValueTupleShadowAlignment(AlignHorizontalCenter, AlignTop)},
            { 4, new ValueTupleShadowAlignment(AlignHorizontalCenter, AlignVerticalCenter)},
            { 5, new ValueTupleShadowAlignment(AlignHorizontalCenter, AlignBottom)},
            { 6, new ValueTupleShadowAlignment(AlignRight, AlignTop)},
            { 7, new ValueTupleShadowAlignment(AlignRight, AlignVerticalCenter)},
            { 8, new ValueTupleShadowAlignment(AlignRight, AlignBottom)}
        };

        /// <summary>
        /// Created once and changed on each call, so every returned effect is this same instance.
        /// </summary>
        private DropShadowEffect _dropShadowEffect;

        public Effect GetImplementation(object props, int offsetAngle)
        {
            if (props == null)
            {
                return null;
            }

            var propAccessor = PropertyAccessor.Create(props);

            if (!propAccessor.GetValue<bool>("Enabled"))
            {
                return null;
            }

            if (_dropShadowEffect == null)
            {
                _dropShadowEffect = new DropShadowEffect
                {
                    BlurRadius = 0,
                    Opacity = 0.5,
                    Color = Colors.Black
                };
            }

            var shadowEffect = propAccessor.GetValue<int>("Shadow");
            // Out-of-range presets are clamped, e.g. 12 becomes 8 and -3 becomes 0.
            shadowEffect = Math.Max(0, Math.Min(8, shadowEffect));

            ValueTupleShadowAlignment valueTupleShadowAlignment = _shadowPresetAlignmentMap[shadowEffect];
            int horizontalAlignment = valueTupleShadowAlignment.Item1;
            int verticalAlignment = valueTupleShadowAlignment.Item2;

            var horizontalThickness = propAccessor.GetValue<int>("HorizontalThickness");
            var verticalThickness = propAccessor.GetValue<int>("VerticalThickness");

            // Left and top give negative offsets and center gives 0, e.g. preset 0 with
            // thicknesses 3 and 4 gives (-3, -4).
            var positionX = 0;

            if (horizontalAlignment == AlignHorizontalCenter)
            {
                positionX = 0;
            }
            else if (horizontalAlignment == AlignLeft)
            {
                positionX = -horizontalThickness;
            }
            else
            {
                positionX = horizontalThickness;
            }

            var positionY = 0;

            if (verticalAlignment == AlignVerticalCenter)
            {
                positionY = 0;
            }
            else if (verticalAlignment == AlignTop)
            {
                positionY = -verticalThickness;
            }
            else
            {
                positionY = verticalThickness;
            }

            SetOffset(_dropShadowEffect, positionX, positionY, offsetAngle);
            SetColor(_dropShadowEffect, propAccessor["Color"]);

            return _dropShadowEffect;
        }

        private void SetOffset(DropShadowEffect dropShadowEffect, int positionX, int positionY, int offsetAngle)
        {
            // Converts the offset, where y points down, into WPF's counterclockwise angle. E.g.
            // (3, 4) gives atan 53.13, Direction -53.13 and depth 5; (-3, -4) gives 180 - 53.13 =
            // 126.87.
            var angle = Math.Atan((double) positionY / positionX) * 180 / Math.PI;

            if (positionX < 0)
            {
                dropShadowEffect.Direction = 180 - angle;
            }
            else
            {
                dropShadowEffect.Direction = -angle;
            }

            // The rotation is added modulo 360, e.g. 450 adds 90.
            dropShadowEffect.Direction += offsetAngle % 360;
            dropShadowEffect.ShadowDepth = Math.Sqrt(positionX * positionX + positionY * positionY);
        }

        private void SetColor(DropShadowEffect dropShadowEffect, object brushProps)
        {
            if (brushProps == null)
            {
                return;
            }

            // Only a solid foreground brush changes the color; other brushes leave whatever the
            // shared effect already holds.
            var brush = Contracts.BRASANOBrush.ConvertToBrush(brushProps).ForeBrush as SolidColorBrush;

            if (brush != null)
            {
                dropShadowEffect.Color = Transform(brush.Color);
                // The brush alpha replaces the default opacity, e.g. alpha 255 gives 1.0.
                dropShadowEffect.Opacity = brush.Color.A / 255.0;
            }
        }

        private static Color Transform(Color color)
        {
            return new Color
            {
                A = color.A,
                R = Transform(color.R),
                G = Transform(color.G),
                B = Transform(color.B),
            };
        }

        private static byte Transform(byte source)
        {
            // Raises each channel to the power 1/2.2, brightening mid tones: 128 becomes 186,
            // while 0 and 255 stay as they are.
            return (byte) (Math.Pow(source / 255.0, 1.0 / 2.2) * 255);
        }
    }
}
