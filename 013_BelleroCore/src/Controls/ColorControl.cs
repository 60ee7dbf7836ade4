/*
 * Keeps one SelectedColor in step with two template parts: a ColorSetControl that picks palette
 * entries by ID and a StandardColorControl for RGB values. OnApplyTemplate finds the parts, pushes
 * the current SelectedColor into each and hooks their change events. Each part's handler writes
 * back into SelectedColor, whose property callback pushes the value on to the parts and raises
 * SelectedColorChanged. Equality checks on every hop stop the values from cycling.
 * _isColorChangedByColorSetChanged marks writes that started in the color-set part, so the RGB
 * part is not overwritten while that update runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    public class ColorControl : Control
    {
        public event EventHandler SelectedColorChanged;

        #region Dependency Properties

        /// <summary>
        /// The metadata default is a transparent direct RGB element with index -1; every change is
        /// routed through OnSelectedColorChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(ColorElement),
            typeof(ColorControl),
            new PropertyMetadata(new ColorElement(Colors.Transparent),
                OnSelectedColorChanged));

        public static readonly DependencyProperty SelectedColorSelectorTypeProperty = DependencyProperty.Register(
            "SelectedColorSelectorType",
            typeof(ColorSelectorType),
            typeof(ColorControl));

        /// <summary>
        /// Only the Both value is consulted, when deciding whether a color-set pick is copied
        /// straight into the RGB part.
        /// </summary>
        public static readonly DependencyProperty ColorConfigurationOptionsProperty = DependencyProperty.Register(
            "ColorConfigurationOptions",
            typeof(ColorSelectorType),
            typeof(ColorControl));

        public static readonly DependencyProperty ColorIdHeaderProperty = DependencyProperty.Register(
            "ColorIdHeader",
            typeof(object),
            typeof(ColorControl),
            new PropertyMetadata("ID"));

        public static readonly DependencyProperty RGBHeaderProperty = DependencyProperty.Register(
            "RGBHeader",
            typeof(object),
            typeof(ColorControl),
            new PropertyMetadata("RGB"));


        #endregion

        #region Constructor and Destructor

        static ColorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorControl), new FrameworkPropertyMetadata(typeof(ColorControl)));

        }

        #endregion

        #region Properties
        public ColorElement SelectedColor
        {
            get { return (ColorElement)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public object ColorIdHeader
        {
            get { return GetValue(ColorIdHeaderProperty); }
            set { SetValue(ColorIdHeaderProperty, value); }
        }

        public object RGBHeader
        {
            get { return GetValue(RGBHeaderProperty); }
            set { SetValue(RGBHeaderProperty, value); }
        }

        public ColorSelectorType SelectedColorSelectorType
        {
            get { return (ColorSelectorType)GetValue(SelectedColorSelectorTypeProperty); }
            set { SetValue(SelectedColorSelectorTypeProperty, value); }
        }

        public ColorSelectorType ColorConfigurationOptions
        {
            get { return (ColorSelectorType)GetValue(ColorConfigurationOptionsProperty); }
            set { SetValue(ColorConfigurationOptionsProperty, value); }
        }

        #endregion

        #region Private Fields

        private ColorSetControl _colorSetControl;
        private StandardColorControl _rgbColorControl;
        /// <summary>
        /// True only while a color-set pick is being written into SelectedColor; during that time
        /// the property callback leaves the RGB part alone.
        /// </summary>
        private bool _isColorChangedByColorSetChanged;

        #endregion

        #region Event Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both parts are optional: a template without one of these names leaves that field
            // null.
            _colorSetControl = GetTemplateChild("ColorSetControl") as ColorSetControl;
            _rgbColorControl = GetTemplateChild("RGBColorControl") as StandardColorControl;

            // Unsubscribing before subscribing keeps a repeated template application from
            // attaching the handler twice to the same part.
            if (_colorSetControl != null)
            {
                _colorSetControl.SelectedColor = SelectedColor;
                _colorSetControl.SelectedColorChanged -= OnColorSetColorControlSelectedColorChanged;
                _colorSetControl.SelectedColorChanged += OnColorSetColorControlSelectedColorChanged;
            }

            if (_rgbColorControl != null)
            {
                _rgbColorControl.SelectedColor = SelectedColor;
                _rgbColorControl.SelectedColorChanged -= OnRGBColorControlSelectedColorChanged;
                _rgbColorControl.SelectedColorChanged += OnRGBColorControlSelectedColorChanged;
            }
        }

        /// <summary>
        /// Runs on every SelectedColor change. It returns early until both template parts exist, so
        /// SelectedColorChanged is not raised before the template is applied.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is ColorControl instance))
            {
                return;
            }

            if (!(e.NewValue is ColorElement value))
            {
                return;
            }

            if (instance._colorSetControl == null || instance._rgbColorControl == null)
            {
                return;
            }

            // ColorElement equality compares ColorIndex for indirect elements and Color otherwise,
            // so a value the part already holds is not pushed again and no echo event follows.
            if (!Equals(instance._colorSetControl.SelectedColor, value))
            {
                instance._colorSetControl.SelectedColor = value;
            }

            if (!instance._isColorChangedByColorSetChanged && !Equals(instance._rgbColorControl.SelectedColor, value))
            {
                instance._rgbColorControl.SelectedColor = value;
            }

            instance.SelectedColorChanged?.Invoke(instance, EventArgs.Empty);
        }

        /// <summary>
        /// Handles a change raised by the color-set part; a null SelectedColor simply adopts the
        /// part's value.
        /// </summary>
        private void OnColorSetColorControlSelectedColorChanged(object sender, EventArgs e)
        {
            if (SelectedColor == null)
            {
                SelectedColor = _colorSetControl.SelectedColor;
                return;
            }

            // ColorSetControl always reports IsColorChangedByColorSet as true, so this matches
            // only while the flag below is set. That is an echo the part raises during the
            // assignment at the end of this method, and for an element without ID use the echo is
            // dropped.
            if (e is ColorChangedEventArgs ev
                && _isColorChangedByColorSetChanged == ev.IsColorChangedByColorSet
                && !SelectedColor.UseColorId)
            {
                return;
            }

            if (Equals(SelectedColor, _colorSetControl.SelectedColor))
            {
                return;
            }

            // The flag brackets the assignment, so the property callback updates the color-set
            // part but skips the RGB part.
            _isColorChangedByColorSetChanged = true;
            SelectedColor = _colorSetControl.SelectedColor;
            _isColorChangedByColorSetChanged = false;

            // When both selectors are configured, the RGB part still receives the new value,
            // copied here directly instead of through the callback.
            if (ColorConfigurationOptions == ColorSelectorType.Both)
            {
                _rgbColorControl.SelectedColor = _colorSetControl.SelectedColor;
            }
        }

        /// <summary>
        /// Pulls an RGB-part change into SelectedColor. The equality guard ends the round trip when
        /// the callback pushes the same value back.
        /// </summary>
        private void OnRGBColorControlSelectedColorChanged(object sender, EventArgs e)
        {
            if (Equals(SelectedColor, _rgbColorControl.SelectedColor))
            {
                return;
            }

            SelectedColor = _rgbColorControl.SelectedColor;
        }

        #endregion
    }
}
