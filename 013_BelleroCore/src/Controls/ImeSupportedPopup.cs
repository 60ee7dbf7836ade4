/*
 * Popup that reacts when keyboard focus moves onto a text box inside it. It calls the Win32
 * SetActiveWindow function on the native window hosting that text box, so that window becomes the
 * active one while the text box has focus.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Key = System.Windows.Input.Key;

namespace Bellero.Core.Controls
{
    public class ImeSupportedPopup : Popup
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SetActiveWindow(IntPtr hWnd);

        static ImeSupportedPopup()
        {
            // handledEventsToo is true, so the handler still runs when another handler has already
            // marked the focus event as handled.
            EventManager.RegisterClassHandler(typeof(ImeSupportedPopup), UIElement.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnPreviewGotKeyboardFocus), true);
        }

        private static void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (e.NewFocus is TextBoxBase textBoxBase && PresentationSource.FromVisual(textBoxBase) is HwndSource hwndSource)
                {
                    SetActiveWindow(hwndSource.Handle);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
