/*
 * Shows a TextBlock's text with the parts matching HighlightText emphasised. Attaching the
 * behavior and changing either property both lead to UpdateText. UpdateText writes plain text when
 * either value is empty and otherwise passes the work to HighlightTextHelper.HighlightText.
 */
namespace Bellero.Core
{
    using Microsoft.Xaml.Behaviors;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Like the attached helper, this behavior writes plain text when either value is empty, so the
    /// TextBlock never keeps old inlines.
    /// </summary>
    public class HighlightTextBehavior : Behavior<TextBlock>
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(HighlightTextBehavior),
                new FrameworkPropertyMetadata(OnTextChanged));

        // Using a DependencyProperty as the backing store for HighlightText. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HighlightTextProperty =
            DependencyProperty.RegisterAttached(
                "HighlightText",
                typeof(string),
                typeof(HighlightTextBehavior),
                new FrameworkPropertyMetadata(OnTextChanged));

        public string Text
        {
            get => GetValue(TextProperty) as string;
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Writes the behavior's TextProperty onto any FrameworkElement; the change callback
        /// re-renders only when the target is a HighlightTextBehavior, so on other elements the
        /// value is only stored.
        /// </summary>
        public static void SetText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement?.SetValue(TextProperty, value);
        }

        public string HighlightText
        {
            get => GetValue(HighlightTextProperty) as string;
            set => SetValue(HighlightTextProperty, value);
        }

        protected override void OnAttached()
        {
            // Values set before attachment produced no output because AssociatedObject was null
            // then, so the text is rendered here once the TextBlock is known.
            UpdateText();
            base.OnAttached();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HighlightTextBehavior)?.UpdateText();
        }

        private void UpdateText()
        {
            var textBlock = AssociatedObject;
            // Before attachment, or after detaching, there is no TextBlock to write to.
            if (textBlock == null)
            {
                return;
            }

            var text = Text;
            var highlightText = HighlightText;

            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(highlightText))
            {
                textBlock.Text = text;
                return;
            }

            HighlightTextHelper.HighlightText(AssociatedObject, text, highlightText);
        }
    }
}
