/*
 * A templatable control that only stores two values for its style or bindings to use: a nullable
 * integer transparency and a slider overlay colour. Both dependency properties are registered
 * without metadata. TransparencyValue therefore starts as null and SliderOverlayColor as the
 * default Color, and no range check, coercion or change callback applies to either. Overriding the
 * default style key makes WPF look up a style keyed to this type instead of Control's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bellero.Core.Controls
{
    public class TransparencyEditorControl : Control
    {
        static TransparencyEditorControl()
        {
            TransparencyValueProperty = DependencyProperty.Register("TransparencyValue", typeof(int?), typeof(TransparencyEditorControl));
            SliderOverlayColorProperty = DependencyProperty.Register("SliderOverlayColor", typeof(Color), typeof(TransparencyEditorControl));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransparencyEditorControl), new FrameworkPropertyMetadata(typeof(TransparencyEditorControl)));
        }

        /// <summary>This public static read-only field contains the identifier for the
        /// <see cref="P:Bellero.Core.Controls.TransparencyEditorControl.TransparencyValue" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TransparencyValueProperty;

        public static readonly DependencyProperty SliderOverlayColorProperty;

        public int? TransparencyValue
        {
            get
            {
                return (int?)GetValue(TransparencyValueProperty);
            }
            set
            {
                SetValue(TransparencyValueProperty, value);
            }
        }

        public Color SliderOverlayColor
        {
            get
            {
                return (Color)GetValue(SliderOverlayColorProperty);
            }
            set
            {
                SetValue(SliderOverlayColorProperty, value);
            }
        }
    }
}
