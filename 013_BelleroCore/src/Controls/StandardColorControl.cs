/*
 * Control that lets the user pick a color either from a fixed list of standard colors or from a
 * color picker, both found as template parts, and keeps the two in step through SelectedColor. A
 * list click or picker change ends in the SelectedColor setter, and a SelectedIndex change can as
 * well; the setter updates the picker, maps the color back to a list index and raises
 * SelectedColorChanged. The _selectingColor flag stops the changes that setter makes from feeding
 * back into it. Updates arriving before the template is applied wait in _pendingValueToUpdate
 * until OnApplyTemplate.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    public sealed class StandardColorControl : Control, IColorControl
    {
        public event EventHandler SelectedColorChanged;

        public static readonly DependencyProperty SelectedIndexProperty;
        /// <summary>
        /// Loaded once by the static constructor and shared by all instances; every control's
        /// ColorList points at this same sequence.
        /// </summary>
        internal static IEnumerable<ColorElement> CachedStandardColorList;

        private ColorElement _selectedColor;
        private bool _selectingColor;
        private Selector _listBox;
        private ColorPicker _colorPicker;
        private ColorElement _pendingValueToUpdate;

        static StandardColorControl()
        {
            SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int),
                typeof(StandardColorControl), new PropertyMetadata(OnSelectedIndexChanged));

            InitializeProperty();

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(StandardColorControl),
                new FrameworkPropertyMetadata(typeof(StandardColorControl)));
        }

        public StandardColorControl()
        {
            // Fixed to the name of the RGB selector type; the property has no setter.
            ColorType = ColorSelectorType.RGB.ToString();
            ColorList = CachedStandardColorList;
        }

        public IEnumerable<ColorElement> ColorList { get; }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public void ActivateControl()
        {
            // With no color chosen, clears any list highlight by setting the index to -1.
            if (SelectedColor == null)
            {
                SelectedIndex = -1;
            }
        }

        public string ColorType { get; }

        public ColorElement SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                // UpdateColorPicker and the SelectedIndex assignment below can trigger handlers
                // that assign SelectedColor again; while the flag is set, those nested assignments
                // are dropped.
                if (_selectingColor)
                {
                    return;
                }

                try
                {
                    _selectingColor = true;
                    var newSelectedIndex = -1;
                    if (value != null)
                    {
                        // The picker is updated even for a value with UseColorId set, but such a
                        // value neither replaces _selectedColor nor raises the event, and the
                        // index ends up -1.
                        UpdateColorPicker(value);
                        if (!value.UseColorId)
                        {
                            // Stored as a new element built from the Color alone.
                            _selectedColor = new ColorElement(value.Color);

                            // E.g. a color equal to a list entry whose ColorIndex is 4 selects
                            // index 4; a color not in the list keeps -1.
                            var colorElement = ColorList?.FirstOrDefault(x => x.Color == value.Color);
                            if (colorElement != null)
                            {
                                newSelectedIndex = colorElement.ColorIndex;
                            }

                            OnSelectedColorChanged();
                        }
                    }

                    // Runs with the guard set, so OnSelectedIndexChanged returns early; a null
                    // value leaves _selectedColor as it was and only resets the index to -1.
                    SelectedIndex = newSelectedIndex;
                }
                finally
                {
                    // Resetting in finally keeps the control from staying locked if any step
                    // throws.
                    _selectingColor = false;
                }
            }
        }

        private static void InitializeProperty()
        {
            CachedStandardColorList = ColorUtility.GetStandardColors();
        }

        public override void OnApplyTemplate()
        {
            // The template can be applied more than once, so handlers on the old parts are removed
            // before the parts are looked up again, avoiding duplicate subscriptions.
            if (_colorPicker != null)
            {
                _colorPicker.SelectedColorChanged -= OnColorPickerSelectedColorChanged;
            }

            if (_listBox != null)
            {
                _listBox.SelectionChanged -= OnSelectionChanged;
            }

            // A missing part, or one of another type, gives null, and that side is then skipped.
            _colorPicker = GetTemplateChild("PART_ColorPicker") as ColorPicker;
            _listBox = GetTemplateChild("PART_ListBox") as Selector;
            if (_colorPicker != null)
            {
                _colorPicker.SelectedColorChanged += OnColorPickerSelectedColorChanged;
            }

            if (_listBox != null)
            {
                _listBox.SelectionChanged += OnSelectionChanged;
            }

            // Applies a SelectedColor that was set before the template existed.
            if (_pendingValueToUpdate != null)
            {
                UpdateColorPicker(_pendingValueToUpdate);
            }

            base.OnApplyTemplate();
        }

        private void OnSelectedColorChanged()
        {
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles index changes made outside the setter, e.g. by a binding: with a current color
        /// and an index other than -1, it reassigns a copy of that color, which reruns the setter,
        /// refreshes the picker, raises SelectedColorChanged and sets the index again from the
        /// color's match in the list.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as StandardColorControl;
            if (control == null)
            {
                return;
            }

            if (control._selectingColor)
            {
                return;
            }

            if (control.SelectedIndex != -1 && control.SelectedColor != null)
            {
                control.SelectedColor = new ColorElement(control.SelectedColor.Color);
            }
        }

        private void OnColorPickerSelectedColorChanged(object sender, EventArgs e)
        {
            if (sender is ColorPicker picker)
            {
                // Skips the assignment when the picker already shows the current color.
                if (SelectedColor == null || !SelectedColor.Color.Equals(picker.SelectedColor))
                {
                    SelectedColor = new ColorElement(picker.SelectedColor);
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts; a change that only removes items leaves the color
            // as it is.
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is ColorElement colorElement)
                {
                    SelectedColor = new ColorElement(colorElement.Color);
                }
            }
        }

        private void UpdateColorPicker(ColorElement value)
        {
            if (_colorPicker == null)
            {
                // when template is not loaded, abort and pend this update until OnApplyTemplate.
                _pendingValueToUpdate = value;
                return;
            }

            // The value is applied now, so any earlier deferred update is discarded.
            _pendingValueToUpdate = null;

            // remove the event handle to unnecessary update event.
            _colorPicker.SelectedColorChanged -= OnColorPickerSelectedColorChanged;

            _colorPicker.SelectedColor = value.Color;
            // Color.ToString() of an sRGB color is "#AARRGGBB", so Substring(3) drops the # and
            // the alpha, e.g. opaque red "#FFFF0000" becomes "FF0000"; intermediate colors show no
            // code.
            _colorPicker.ColorCode = !value.IsIntermediate ? value.Color.ToString().Substring(3) : string.Empty;

            // restore the event handle.
            _colorPicker.SelectedColorChanged += OnColorPickerSelectedColorChanged;
        }
    }
}
