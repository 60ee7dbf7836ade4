/*
 * Binds SelectedColor to an HsvControl template part and mirrors it as six-digit hex text in
 * ColorCode. A new SelectedColor is pushed into the HSV part, then SelectedColorChanged is raised
 * and ColorCode is rewritten. A valid ColorCode edit sets SelectedColor, while invalid text is
 * kept during typing and reset when focus leaves. Mouse capture on the HSV part or the spectrum
 * slider brackets a drag, and ColorChanging reports the HSV changes made during it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.FormattableString;

namespace Bellero.Core.Controls
{
    public sealed class ColorPicker : Control
    {
        /// <summary>
        /// Raised for HSV changes while a part holds mouse capture, except the first change after
        /// capture begins.
        /// </summary>
        public event EventHandler ColorChanging;
        public event EventHandler SelectedColorChanged;

        #region Dependency Properties

        public static readonly DependencyProperty ColorCodeProperty = DependencyProperty.Register(
            "ColorCode",
            typeof(string),
            typeof(ColorPicker),
            new PropertyMetadata(string.Empty, OnColorCodeTextChanged));

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(Color),
            typeof(ColorPicker),
            new PropertyMetadata(Colors.Black, OnColorChanged));

        #endregion
        #region Constructor and Destructor

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        #endregion

        #region Properties

        public string ColorCode
        {
            get { return (string)GetValue(ColorCodeProperty); }
            set { SetValue(ColorCodeProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        #endregion

        #region Private Fields

        private HsvControl _hsvControl;
        /// <summary>
        /// Set when capture begins and cleared by the first HSV change, so that first change is not
        /// reported through ColorChanging.
        /// </summary>
        private bool _isColorChangeStarted;
        /// <summary>
        /// True for as long as the HSV part or the spectrum slider holds mouse capture.
        /// </summary>
        private bool _isColorChanging;

        /// <summary>
        /// Only its mouse-capture events are used; its color changes are not handled by this class.
        /// </summary>
        private SpectrumSlider _spectrumSlider;

        #endregion

        #region Event Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the old parts first, so a re-applied template leaves no duplicate
            // subscriptions.
            if (_hsvControl != null)
            {
                _hsvControl.SelectedColorChanged -= OnHsvControlColorChanged;
                _hsvControl.GotMouseCapture -= OnGotMouseCapture;
                _hsvControl.LostMouseCapture -= OnLostMouseCapture;
            }

            if (_spectrumSlider != null)
            {
                _spectrumSlider.GotMouseCapture -= OnGotMouseCapture;
                _spectrumSlider.LostMouseCapture -= OnLostMouseCapture;
            }

            _hsvControl = GetTemplateChild("hsvControl") as HsvControl;
            _spectrumSlider = GetTemplateChild("spectrumSlider") as SpectrumSlider;

            if (_hsvControl != null)
            {
                // The part gets the current value before its change handler is attached, so this
                // initial push does not come back as a change.
                _hsvControl.SelectedColor = SelectedColor;
                _hsvControl.SelectedColorChanged += OnHsvControlColorChanged;
                _hsvControl.GotMouseCapture += OnGotMouseCapture;
                _hsvControl.LostMouseCapture += OnLostMouseCapture;
            }

            if (_spectrumSlider != null)
            {
                _spectrumSlider.GotMouseCapture += OnGotMouseCapture;
                _spectrumSlider.LostMouseCapture += OnLostMouseCapture;
            }
        }

        private void OnSelectedColorChanged()
        {
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);

            UpdateColorCodeWithSelectedColor();
        }

        /// <summary>
        /// Property callback for SelectedColor. While the HSV part is missing it returns before
        /// raising SelectedColorChanged or updating ColorCode.
        /// </summary>
        private static void OnColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ColorPicker instance))
            {
                return;
            }

            if (e.NewValue == null)
            {
                instance.ApplyTemplate();
                return;
            }

            var color = (Color)e.NewValue;

            if (instance._hsvControl == null)
            {
                return;
            }

            // Skipping an equal value avoids a redundant HSV update and the change event it would
            // raise.
            if (instance._hsvControl.SelectedColor != color)
            {
                instance._hsvControl.SelectedColor = color;
            }

            instance.OnSelectedColorChanged();
        }

        /// <summary>
        /// When focus leaves with text that does not parse as #RRGGBB, ColorCode is restored from
        /// SelectedColor.
        /// </summary>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!ColorUtility.TryToColorFromHtml(Invariant($"#{ColorCode}"), out Color color))
            {
                UpdateColorCodeWithSelectedColor();
            }

            base.OnPreviewLostKeyboardFocus(e);
        }

        /// <summary>
        /// Valid hex text, e.g. "FF8000", which is parsed as "#FF8000", becomes SelectedColor.
        /// Invalid text is left alone while keyboard focus is inside the control and replaced
        /// otherwise.
        /// </summary>
        private static void OnColorCodeTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ColorPicker instance))
            {
                return;
            }

            if (ColorUtility.TryToColorFromHtml(Invariant($"#{e.NewValue}"), out Color color))
            {
                instance.SelectedColor = color;
                return;
            }

            if (!instance.IsKeyboardFocusWithin)
            {
                instance.UpdateColorCodeWithSelectedColor();
            }
        }

        /// <summary>
        /// Writes RRGGBB: Color.ToString yields "#AARRGGBB" and the first three characters are
        /// dropped, so alpha is not shown. The ColorCode callback then parses the same color, which
        /// leaves SelectedColor unchanged.
        /// </summary>
        private void UpdateColorCodeWithSelectedColor()
        {
            ColorCode = SelectedColor.ToString().Substring(ColorElementToLabelConverter.ApplicableColorValue);
        }

        private void OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            _isColorChangeStarted = true;
            _isColorChanging = true;
        }

        /// <summary>
        /// During a drag, capture sets both flags. The first change sees _isColorChangeStarted true
        /// and raises nothing, and every later change while captured raises ColorChanging. A change
        /// equal to SelectedColor is ignored and does not clear the started flag.
        /// </summary>
        private void OnHsvControlColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (SelectedColor == e.NewValue)
            {
                return;
            }

            if (_isColorChanging && !_isColorChangeStarted)
            {
                ColorChanging?.Invoke(this, EventArgs.Empty);
            }

            SelectedColor = e.NewValue;
            _isColorChangeStarted = false;
        }

        /// <summary>
        /// Ending capture clears both flags, so later programmatic HSV changes raise no
        /// ColorChanging.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            _isColorChangeStarted = false;
            _isColorChanging = false;
        }

        #endregion
    }
}
