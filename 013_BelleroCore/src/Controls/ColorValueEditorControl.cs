/*
 * Lookless color-editor control whose state lives entirely in dependency properties: whether the
 * editor is expanded, which selector type is active and which options are offered, the selected
 * ColorElement, two header contents and a label. It has no behaviour of its own, so its template
 * and bindings supply everything it does. The static constructor points the default style key at
 * this type so that a theme style keyed by the type supplies that template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class ColorValueEditorControl : Control
    {
        static ColorValueEditorControl()
        {
            // Without this override the style looked up would be the one for the base Control type
            // rather than one keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColorValueEditorControl),
                new FrameworkPropertyMetadata(typeof(ColorValueEditorControl)));
        }

        public bool IsColorValueEditorExpanded
        {
            // The wrappers only forward to GetValue and SetValue; bindings and styles set the
            // property directly, so logic added to a wrapper would be bypassed.
            get { return (bool) GetValue(IsColorValueEditorExpandedProperty); }
            set { SetValue(IsColorValueEditorExpandedProperty, value); }
        }

        public ColorSelectorType SelectedColorSelectorType
        {
            get { return (ColorSelectorType) GetValue(SelectedColorSelectorTypeProperty); }
            set { SetValue(SelectedColorSelectorTypeProperty, value); }
        }

        public ColorSelectorType ColorConfigurationOptions
        {
            get { return (ColorSelectorType) GetValue(ColorConfigurationOptionsProperty); }
            set { SetValue(ColorConfigurationOptionsProperty, value); }
        }

        public ColorElement SelectedColor
        {
            get { return (ColorElement) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Object ColorIdHeader
        {
            get { return GetValue(ColorIdHeaderProperty); }
            set { SetValue(ColorIdHeaderProperty, value); }
        }

        public Object RGBHeader
        {
            get { return GetValue(RGBHeaderProperty); }
            set { SetValue(RGBHeaderProperty, value); }
        }

        public String ColorLabel
        {
            get { return (string) GetValue(ColorLabelProperty); }
            set { SetValue(ColorLabelProperty, value); }
        }

        #region Register Color UI Dependency Proerty

        /// <summary>
        /// Defaults to Both when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty SelectedColorSelectorTypeProperty =
            DependencyProperty.Register("SelectedColorSelectorType", typeof (ColorSelectorType),
                typeof (ColorValueEditorControl), new PropertyMetadata(ColorSelectorType.Both));

        /// <summary>
        /// Typed Object so a header can be a string or any other content.
        /// </summary>
        public static readonly DependencyProperty ColorIdHeaderProperty =
            DependencyProperty.Register("ColorIdHeader", typeof (Object), typeof (ColorValueEditorControl));

        public static readonly DependencyProperty RGBHeaderProperty =
            DependencyProperty.Register("RGBHeader", typeof (Object), typeof (ColorValueEditorControl));

        public static readonly DependencyProperty ColorLabelProperty =
            DependencyProperty.Register("ColorLabel", typeof (String), typeof (ColorValueEditorControl));

        /// <summary>
        /// This default ColorElement is created once and shared by every instance that does not set
        /// its own SelectedColor, so any change made to that object would show in all of them.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof (ColorElement), typeof (ColorValueEditorControl),
                new PropertyMetadata(new ColorElement(Colors.Transparent)));

        /// <summary>
        /// With null metadata the default is the enum's zero value, not Both as for
        /// SelectedColorSelectorType.
        /// </summary>
        public static readonly DependencyProperty ColorConfigurationOptionsProperty =
            DependencyProperty.Register("ColorConfigurationOptions", typeof (ColorSelectorType),
                typeof (ColorValueEditorControl), null);

        /// <summary>
        /// With null metadata this defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsColorValueEditorExpandedProperty =
            DependencyProperty.Register("IsColorValueEditorExpanded", typeof (Boolean), typeof (ColorValueEditorControl),
                null);

        #endregion Register Color UI Dependency Proerty
    }
}
