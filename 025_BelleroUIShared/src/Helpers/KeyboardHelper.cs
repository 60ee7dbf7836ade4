/*
 * Reports which modifier keys are held, and treats the AltGr key as Alt only on an English
 * keyboard layout. Each check reads the current WPF keyboard state when it is called.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Globalization;
    using System.Windows.Input;

    public static class KeyboardHelper
    {
        public static bool IsOnlyAltControl()
        {
            return IsAltDown() && IsControlDown() && !IsShiftDown();
        }

        public static bool IsOnlyControlShift()
        {
            return IsControlDown() && IsShiftDown() && !IsAltDown();
        }

        public static bool IsOnlyControl()
        {
            // This is an exact comparison, so any extra modifier makes it false.
            return Keyboard.Modifiers == ModifierKeys.Control;
        }

        private static bool IsEnglishKeyBoard()
        {
            var keyboardLayout = NativeMethods.GetKeyboardLayout(0);

            // The low 16 bits of the current thread's layout handle are used as the culture
            // identifier.
            var culture = new CultureInfo(((int)keyboardLayout) & 0xFFFF);

            return "en".Equals(culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// AltGr shows up as right Alt together with left Ctrl, and a held right Ctrl rules this
        /// case out.
        /// </summary>
        private static bool IsAltGr() => Keyboard.IsKeyDown(Key.RightAlt) &&
                                        Keyboard.IsKeyDown(Key.LeftCtrl) &&
                                        !Keyboard.IsKeyDown(Key.RightCtrl);

        private static bool IsShiftDown()
        {
            return Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        }

        private static bool IsControlDown()
        {
            return Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }

        private static bool IsKeyDown(Key key)
        {
            return Keyboard.IsKeyDown(key);
        }

        private static bool IsAltDown()
        {
            // AltGr (Alt+Ctrl)
            // Необходима проверка на отжатые клавиши Left и Right Alt, т.к. Keyboard.Modifiers считает что жмем опять только Alt, а не AltGr
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                return false;
            }

            if (IsKeyDown(Key.LeftAlt))
            {
                return true;
            }

            // Right Alt without the AltGr pattern still counts as Alt.
            if (!IsAltGr())
            {
                return true;
            }

            // With AltGr held, Alt counts only on an English layout; on other layouts
            // IsOnlyAltControl returns false.
            if (IsEnglishKeyBoard())
            {
                return true;
            }

            return false;
        }
    }
}
