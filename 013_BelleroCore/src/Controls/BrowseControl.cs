/*
 * Lookless control that exposes a browse command, a path string and a flag for whether the path
 * may be typed in, all as dependency properties for its default style to bind to. The static
 * constructor registers the three properties and points the default style key at this type, so the
 * theme style for BrowseControl is applied. None of the properties has a change callback, and the
 * control holds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bellero.Core.Controls
{
    public class BrowseControl : Control
    {
        public static readonly DependencyProperty BrowseCommandProperty;
        public static readonly DependencyProperty BrowsePathProperty;
        public static readonly DependencyProperty IsBrowsePathEditableProperty;

        static BrowseControl()
        {
            BrowseCommandProperty = DependencyProperty.Register(nameof(BrowseCommand), typeof (ICommand), typeof (BrowseControl),
                new FrameworkPropertyMetadata(null));
            BrowsePathProperty = DependencyProperty.Register(nameof(BrowsePath), typeof (string), typeof (BrowseControl),
                new FrameworkPropertyMetadata(null));
            // The path is editable by default unless a style, binding or caller sets this to
            // false.
            IsBrowsePathEditableProperty = DependencyProperty.Register(nameof(IsBrowsePathEditable), typeof(bool), typeof(BrowseControl),
              new FrameworkPropertyMetadata(true));

            DefaultStyleKeyProperty.OverrideMetadata(typeof (BrowseControl),
                new FrameworkPropertyMetadata(typeof (BrowseControl)));
        }

        public ICommand BrowseCommand
        {
            get { return (ICommand)GetValue(BrowseCommandProperty); }
            set { SetValue(BrowseCommandProperty, value); }
        }

        public string BrowsePath
        {
            get { return (string)GetValue(BrowsePathProperty); }
            set { SetValue(BrowsePathProperty, value); }
        }

        public bool IsBrowsePathEditable
        {
            get { return (bool)GetValue(IsBrowsePathEditableProperty); }
            set { SetValue(IsBrowsePathEditableProperty, value); }
        }
    }
}
