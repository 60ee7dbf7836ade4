/*
 * Draws a saturation/value square for the current Hue and turns mouse picks into a color. Hue,
 * Saturation and Value on one side and SelectedColor on the other are kept in step both ways:
 * OnHsvChanged recomputes the color from the three numbers, and OnSelectedColorChanged converts a
 * color set from outside back into them. The shared _isUpdating flag stops each direction from
 * re-running the other while it writes. A press captures the mouse, so a drag keeps picking until
 * the button is released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// The saturation/value square of the color picker for one Hue: saturation grows from left to
    /// right and value from bottom to top. Clicking or dragging (with the mouse captured) picks
    /// the color under the mouse; SelectedColor set from outside moves the marker (and the hue).
    /// </summary>
    public class HsvControl : Control
    {
        /// <summary>
        /// Radius of the ring that marks the selected point; ClipToBounds cuts the ring off at the
        /// square's edges.
        /// </summary>
        private const double MarkerRadius = 5;

        /// <summary>
        /// AffectsRender redraws the square for a new hue; two-way by default, so a bound source
        /// also gets the hue taken from a color set from outside.
        /// </summary>
        public static readonly DependencyProperty HueProperty = DependencyProperty.Register(
            nameof(Hue), typeof(double), typeof(HsvControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHsvChanged));

        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register(
            nameof(Saturation), typeof(double), typeof(HsvControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnHsvChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(HsvControl),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnHsvChanged));

        /// <summary>
        /// Two-way by default, so a bound source receives colors picked with the mouse; its
        /// callback raises SelectedColorChanged on every change.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(HsvControl),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(HsvControl));

        private bool _isUpdating;

        public HsvControl()
        {
            ClipToBounds = true;
            Cursor = Cursors.Cross;
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        /// <summary>
        /// In degrees, 0 to 360.
        /// </summary>
        public double Hue
        {
            get => (double)GetValue(HueProperty);
            set => SetValue(HueProperty, value);
        }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public double Saturation
        {
            get => (double)GetValue(SaturationProperty);
            set => SetValue(SaturationProperty, value);
        }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capture keeps moves arriving after the pointer leaves the square, where picks clamp
            // to the nearest edge; marking the event handled stops it bubbling to parents.
            CaptureMouse();
            PickAt(e.GetPosition(this));
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only a drag that began with a press on this control picks; hovering alone does not.
            if (IsMouseCaptured)
            {
                PickAt(e.GetPosition(this));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            if (area.IsEmpty || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            // Three layers: the pure hue, then white fading out from left to right (low saturation
            // at the left), then black fading in from top to bottom (low value at the bottom).
            drawingContext.DrawRectangle(new SolidColorBrush(ColorUtility.ConvertHsvToRgb(Hue, 1.0, 1.0)), null, area);
            drawingContext.DrawRectangle(new LinearGradientBrush(Colors.White, Color.FromArgb(0, 255, 255, 255), 0.0), null, area);
            drawingContext.DrawRectangle(new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black, 90.0), null, area);

            // Inverse of PickAt: Saturation 0.25 and Value 0.75 in a 200 by 100 square put the
            // marker at (50, 25); the ring is black over the light upper half, white over the dark
            // lower half.
            var marker = new Point(Saturation * area.Width, (1.0 - Value) * area.Height);
            drawingContext.DrawEllipse(null, new Pen(Value > 0.5 ? Brushes.Black : Brushes.White, 1.5), marker, MarkerRadius, MarkerRadius);
        }

        private void PickAt(Point position)
        {
            var width = ActualWidth;
            var height = ActualHeight;
            // With no size yet, or when collapsed, there is no area to map the point onto, so
            // nothing changes.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // The flag keeps each of the two assignments from setting SelectedColor on its own; it
            // is set once below, from the finished pair.
            _isUpdating = true;
            try
            {
                // Clamped to 0..1: dragging to x = -10 gives saturation 0, and y = 25 in a 100
                // high square gives value 0.75.
                Saturation = Math.Max(0.0, Math.Min(1.0, position.X / width));
                Value = Math.Max(0.0, Math.Min(1.0, 1.0 - (position.Y / height)));
            }
            finally
            {
                _isUpdating = false;
            }

            SelectedColor = ColorUtility.ConvertHsvToRgb(Hue, Saturation, Value);
        }

        private static void OnHsvChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (HsvControl)d;
            // Skipped while PickAt or OnSelectedColorChanged is writing, since they set or already
            // hold the matching color.
            if (!control._isUpdating)
            {
                control.SelectedColor = ColorUtility.ConvertHsvToRgb(control.Hue, control.Saturation, control.Value);
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (HsvControl)d;
            var color = (Color)e.NewValue;
            // A color the current HSV already gives, as after every pick, leaves the HSV alone: a
            // color several HSV triples give, such as black at value 0, would otherwise be
            // converted back to one of them and could move the marker.
            if (ColorUtility.ConvertHsvToRgb(control.Hue, control.Saturation, control.Value) != color)
            {
                ColorUtility.ConvertRgbToHsv(color, out var hue, out var saturation, out var value);
                control._isUpdating = true;
                try
                {
                    // A grey has no hue of its own, so the hue shown is kept.
                    if (saturation > 0)
                    {
                        control.Hue = hue;
                    }

                    control.Saturation = saturation;
                    control.Value = value;
                }
                finally
                {
                    control._isUpdating = false;
                }
            }

            ColorUtility.FireSelectedColorChangedEvent(control, SelectedColorChangedEvent, (Color)e.OldValue, color);
        }
    }
}
