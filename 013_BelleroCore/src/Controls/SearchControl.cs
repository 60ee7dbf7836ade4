/*
 * Lookless search box control that exposes search text, watermark text and a maximum length as
 * dependency properties. Its look comes from the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bellero.Core.Controls
{
    public class SearchControl : Control
    {
        /// <summary>
        /// The registered names must match the wrapper property names, since XAML and bindings
        /// reach these values through the registered name.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText", typeof(string), typeof(SearchControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchWatermarkTextProperty = DependencyProperty.Register(
            "SearchWatermarkText", typeof(string), typeof(SearchControl), new PropertyMetadata(null));

        /// <summary>
        /// MaxLength defaults to 512 when it is not set, while SearchText and the watermark default
        /// to null.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength",
            typeof(int), typeof(SearchControl), new PropertyMetadata(512));

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }
        static SearchControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(typeof(SearchControl)));
        }
        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public string SearchWatermarkText
        {
            get => (string)GetValue(SearchWatermarkTextProperty);
            set => SetValue(SearchWatermarkTextProperty, value);
        }
    }
}
