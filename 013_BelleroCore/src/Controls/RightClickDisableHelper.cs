/*
 * Attached property, registered as IsRightClickEnabled and true by default, that when set to false
 * makes an element swallow right-button-up by marking the preview event handled.
 */
using System.Windows;
using System.Windows.Input;

namespace Bellero.Core.Controls
{
    public static class RightClickDisableHelper
    {
        /// <summary>
        /// The field name says disabled, yet the registered name, the accessors and the default all
        /// mean enabled. The callback runs only on a real change, so repeated false values add no
        /// second handler.
        /// </summary>
        public static readonly DependencyProperty RightButtonClickDisabledProperty = DependencyProperty.RegisterAttached("IsRightClickEnabled", typeof(bool), typeof(RightClickDisableHelper), new FrameworkPropertyMetadata(true, OnRightButtonClickDisabledPropertyChanged));

        public static bool GetIsRightClickEnabled(DependencyObject dp)
        {
            return (bool)dp.GetValue(RightButtonClickDisabledProperty);
        }

        public static void SetIsRightClickEnabled(DependencyObject dp, bool value)
        {
            dp.SetValue(RightButtonClickDisabledProperty, value);
        }
        private static void OnRightButtonClickDisabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // Elements that are not FrameworkElements are ignored, and the value is stored without
            // effect.
            if (frameworkElement == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                frameworkElement.PreviewMouseRightButtonUp -= OnIsRightClickEnabledValueChanged;
            }
            else
            {
                frameworkElement.PreviewMouseRightButtonUp += OnIsRightClickEnabledValueChanged;
            }
        }
        private static void OnIsRightClickEnabledValueChanged(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
