/*
 * An IntegerUpDown with its spinner buttons turned off by default. Outside keyboard editing, it
 * keeps the text of its inner TextBox in step with Value, and it moves the caret to the end after
 * a commit or after invalid text.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class DelayedIntegerUpDown : IntegerUpDown
    {
        static DelayedIntegerUpDown()
        {
            ShowButtonSpinnerProperty.OverrideMetadata(typeof(DelayedIntegerUpDown),
                new FrameworkPropertyMetadata(false));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (TextBox != null)
            {
                TextBox.TextChanged += TextBox_TextChanged;
            }
        }
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            base.OnTextChanged(oldValue, newValue);
            if (!IsValidText(newValue) && TextBox != null)
            {
                TextBox.CaretIndex = TextBox.Text.Length;
            }
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While keyboard focus is inside the control, the typed text is left as it is.
            if (IsKeyboardFocusWithin)
            {
                return;
            }
            // Outside typing, empty or non-integer text such as "12a" is replaced by the text of
            // the current value, and valid text is pushed into Value.
            if (!IsValidText(TextBox.Text))
            {
                TextBox.Text = this.ConvertValueToText();
                return;
            }
            SyncTextAndValueProperties(true, this.TextBox.Text);
        }
        private static bool IsValidText(string text)
        {
            return !string.IsNullOrEmpty(text) && int.TryParse(text, out _);
        }
        public override bool CommitInput()
        {
            if (TextBox == null) return false;
            var result = base.CommitInput();
            // Moving the caret to the end after a commit keeps it past the last digit.
            TextBox.CaretIndex = TextBox.Text.Length;
            return result;
        }
    }
}
