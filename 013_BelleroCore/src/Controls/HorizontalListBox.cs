/*
 * A single-selection ListBox that looks up its own default style. It carries two value converters
 * as dependency properties, ToggleStyleSelectorConverter and ToggleIconSelectorConverter,
 * registered with no change callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bellero.Core.Controls
{
    public class HorizontalListBox : ListBox
    {
        public static readonly DependencyProperty ToggleStyleSelectorConverterProperty;
        public static readonly DependencyProperty ToggleIconSelectorConverterProperty;
        
        /// <summary>
        /// Registration happens in the static constructor, so the fields are set before any
        /// instance exists.
        /// </summary>
        static HorizontalListBox()
        {
            ToggleStyleSelectorConverterProperty = DependencyProperty.Register("ToggleStyleSelectorConverter", typeof(IValueConverter), typeof(HorizontalListBox), new PropertyMetadata((PropertyChangedCallback)null));
            ToggleIconSelectorConverterProperty = DependencyProperty.Register("ToggleIconSelectorConverter", typeof(IValueConverter), typeof(HorizontalListBox), new PropertyMetadata((PropertyChangedCallback)null));

            // Makes the theme look up a style keyed by this type instead of the ListBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalListBox), new FrameworkPropertyMetadata(typeof(HorizontalListBox)));
            // Only the default changes; an instance can still set another SelectionMode.
            SelectionModeProperty.OverrideMetadata(typeof(HorizontalListBox), new FrameworkPropertyMetadata(SelectionMode.Single));
        }

        public IValueConverter ToggleStyleSelectorConverter
        {
            get { return (IValueConverter)GetValue(ToggleStyleSelectorConverterProperty); }
            set { SetValue(ToggleStyleSelectorConverterProperty, value);}
        }

        public IValueConverter ToggleIconSelectorConverter
        {
            get { return (IValueConverter)GetValue(ToggleIconSelectorConverterProperty); }
            set { SetValue(ToggleIconSelectorConverterProperty, value); }
        }
    }
}
