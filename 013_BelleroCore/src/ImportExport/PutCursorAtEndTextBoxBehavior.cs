/*
 * Behavior that keeps a TextBox caret and horizontal scroll at the end of the text, so the end of
 * a long path stays visible. It moves them once when the box loads and again on each text change
 * made while the box is not focused.
 */
namespace Bellero.Core.ImportExport
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Xaml.Behaviors;

    internal class PutCursorAtEndTextBoxBehavior : Behavior<UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();

            _textBox = AssociatedObject as TextBox;

            // On anything other than a TextBox the behavior hooks nothing, and detaching returns
            // early.
            if (_textBox == null)
            {
                return;
            }

            _textBox.TextChanged += TextBoxTextChanged;
            _textBox.Loaded += TextBoxLoaded;
        }

        private void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            MoveCursorToEnd();
        }

        protected override void OnDetaching()
        {
            if (_textBox == null)
            {
                return;
            }

            _textBox.TextChanged -= TextBoxTextChanged;
            _textBox.Loaded -= TextBoxLoaded;

            base.OnDetaching();
        }

        private void TextBoxTextChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            // Only changes made from code, while the user is not editing, move the caret, so
            // typing position is kept.
            if (!_textBox.IsFocused)
            {
                MoveCursorToEnd();
            }
        }

        private void MoveCursorToEnd()
        {
            _textBox.CaretIndex = _textBox.Text.Length;
            // Scrolling to the largest offset clamps to the right edge.
            _textBox.ScrollToHorizontalOffset(double.MaxValue);
        }
    }
}
