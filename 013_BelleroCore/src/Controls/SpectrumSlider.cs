/*
 * A slider whose Value is a hue in degrees and whose SelectedColor is that hue at full saturation
 * and value. OnValueChanged turns a new Value into a color, OnSelectedColorChanged turns a color
 * set from outside back into a Value, and the shared _isUpdating flag stops each from re-running
 * the other. The spectrum brush is built once in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// The hue slider of the color picker: its value is the hue in degrees (0 to 360) over a
    /// background showing the spectrum, and SelectedColor is that hue at full saturation and value.
    /// </summary>
    public class SpectrumSlider : Slider
    {
        private const int SpectrumColorCount = 12;

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(SpectrumSlider), new PropertyMetadata(Colors.Red, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(SpectrumSlider));

        private bool _isUpdating;

        public SpectrumSlider()
        {
            Minimum = 0;
            Maximum = 360;
            // The gradient's direction comes from Orientation as it is here: left to right when
            // horizontal, top to bottom otherwise.
            Background = CreateSpectrumBrush(Orientation);
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (_isUpdating)
            {
                return;
            }

            // Without the flag the new color would come back through OnSelectedColorChanged and
            // set Value again. Value 120 gives hue 120 at full saturation and value.
            _isUpdating = true;
            try
            {
                SelectedColor = ColorUtility.ConvertHsvToRgb(newValue, 1.0, 1.0);
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (SpectrumSlider)d;
            if (!slider._isUpdating)
            {
                // Keeps OnValueChanged from replacing a color set from outside, such as a dark
                // red, with its full-value hue; only the hue is read from it.
                slider._isUpdating = true;
                try
                {
                    ColorUtility.ConvertRgbToHsv((Color)e.NewValue, out var hue, out _, out _);
                    slider.Value = hue;
                }
                finally
                {
                    slider._isUpdating = false;
                }
            }

            ColorUtility.FireSelectedColorChangedEvent(slider, SelectedColorChangedEvent, (Color)e.OldValue, (Color)e.NewValue);
        }

        private static Brush CreateSpectrumBrush(Orientation orientation)
        {
            var colors = ColorUtility.GetSpectrumColors(SpectrumColorCount);
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = orientation == Orientation.Horizontal ? new Point(1, 0) : new Point(0, 1)
            };
            for (var i = 0; i < colors.Length; i++)
            {
                // Stops sit at i/12: 0, 1/12 up to 11/12, so stop 3 is at 0.25, leaving room for
                // the closing stop at 1.0.
                brush.GradientStops.Add(new GradientStop(colors[i], (double)i / colors.Length));
            }

            // The spectrum closes on red again at the end.
            brush.GradientStops.Add(new GradientStop(colors[0], 1.0));
            // Frozen, so the brush can no longer be changed.
            brush.Freeze();
            return brush;
        }
    }
}
