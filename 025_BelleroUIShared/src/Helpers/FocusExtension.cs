/*
 * Defines an attached IsFocused property that moves keyboard focus to a UIElement when its value
 * becomes true, which lets focus be driven from a binding.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System.Windows;

    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(FocusExtension),
            new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj?.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement uie))
            {
                return;
            }

            // The callback runs only when the value changes, so focusing again needs the value
            // reset to false first. Setting false does not remove focus.
            if ((bool)e.NewValue)
            {
                uie.Focus();
            }
        }
    }
}
