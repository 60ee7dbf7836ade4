/*
 * An attached property that, when true on a Window, adds a message hook once the window's HWND
 * exists. The hook marks WM_NCHITTEST messages as handled whenever lParam does not fit in 32 bits,
 * returning zero. Setting the property to false only removes the SourceInitialized handler; a hook
 * that was already added stays in place.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Bellero.UI.Shared.Behaviors
{
    public static class WindowBehavior
    {
        public static readonly DependencyProperty Handle64BitNCHitTestLParameterProperty =
            DependencyProperty.RegisterAttached("Handle64BitNCHitTestLParameter", typeof(bool), typeof(WindowBehavior), new FrameworkPropertyMetadata(false, OnHandle64BitNCHitTestLParam));

        private const int WmNCHitTest = 0x0084;

        public static bool GetHandle64BitNCHitTestLParameter(DependencyObject window)
        {
            if (window is null)
            {
                return false;
            }

            return (bool)window.GetValue(Handle64BitNCHitTestLParameterProperty);
        }

        public static void SetHandle64BitNCHitTestLParameter(DependencyObject window, bool value)
        {
            window?.SetValue(Handle64BitNCHitTestLParameterProperty, value);
        }

        private static void OnHandle64BitNCHitTestLParam(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Window w)
            {
                // Unsubscribing first keeps a single subscription when the value is set true more
                // than once.
                w.SourceInitialized -= OnSourceInitialized;
                if ((bool)e.NewValue)
                {
                    w.SourceInitialized += OnSourceInitialized;
                }
            }
        }

        private static void OnSourceInitialized(object sender, EventArgs e)
        {
            if (sender is Window w)
            {
                ((HwndSource)PresentationSource.FromVisual(w))?.AddHook(HandleLongLParam);
            }
        }

        private static IntPtr HandleLongLParam(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // With handled set, the hook's zero result is used and WPF does not process the
            // message itself; all other messages pass through unhandled.
            if (msg == WmNCHitTest && !IsInt(lParam))
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        private static bool IsInt(IntPtr ptr)
        {
            var val = (long)ptr;
            // Example: 4294967296 is above int.MaxValue and gives false; -5 fits and gives true.
            return val <= int.MaxValue && val >= int.MinValue;
        }
    }
}
