/*
 * Attached properties that render a TextBlock's text with case-insensitive matches of a term shown
 * as bold runs in the application's SearchHighlightBrush. Setting Text or TextToBeHighlighted
 * calls OnTextChanged, which reads both values back and either assigns plain text or calls
 * HighlightText. HighlightText, which HighlightTextBehavior also calls, clears the TextBlock,
 * splits the text around the matches and appends one Run per piece.
 */
namespace Bellero.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    public static class HighlightTextHelper
    {
        /// <summary>
        /// Read once when the class is first initialised, so Application.Current must exist at that
        /// point; FindResource throws if the key is not found.
        /// </summary>
        private static readonly Brush SearchHighlightBrush = Application.Current.FindResource("SearchHighlightBrush") as Brush;

        #region Dependency properties

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(HighlightTextHelper),
                new FrameworkPropertyMetadata(null, OnTextChanged));

        public static string GetText(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement?.GetValue(TextProperty);
        }

        public static void SetText(FrameworkElement frameworkElement, string value)
        {
            frameworkElement?.SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextToBeHighlightedProperty =
            DependencyProperty.RegisterAttached(
                "TextToBeHighlighted",
                typeof(string),
                typeof(HighlightTextHelper),
                new FrameworkPropertyMetadata(null, OnTextChanged));

        public static string GetTextToBeHighlighted(FrameworkElement frameworkElement)
        {
            return (string)frameworkElement?.GetValue(TextToBeHighlightedProperty);
        }

        public static void SetTextToBeHighlighted(FrameworkElement frameworkElement, string value)
        {
            frameworkElement?.SetValue(TextToBeHighlightedProperty, value);
        }

        #endregion

        #region DependencyProperty implementations

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On an element that is not a TextBlock, the values are stored but nothing is
            // rendered.
            var textBlock = d as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            SetTextBlockTextAndHighlightTerm(textBlock, GetText(textBlock), GetTextToBeHighlighted(textBlock));
        }

        private static void SetTextBlockTextAndHighlightTerm(TextBlock textBlock, string text, string textToBeHighlighted)
        {
            // With an empty term or empty text the TextBlock shows the plain text, which also
            // drops inlines from an earlier highlight.
            if (string.IsNullOrEmpty(textToBeHighlighted) || string.IsNullOrEmpty(text))
            {
                textBlock.Text = text ?? string.Empty;
                return;
            }

            HighlightText(textBlock, text, textToBeHighlighted);
        }

        #endregion

        internal static void HighlightText(TextBlock textBlock, string text, string textToBeHighlighted)
        {
            // Assigning Text replaces the existing Inlines, so runs from an earlier highlight do
            // not accumulate.
            textBlock.Text = string.Empty;

            // ContainsIgnoreCase trims the term, but the split below uses it as given: for the
            // term "cat " in "a cat" the check passes, no split match is found, and the whole text
            // becomes one plain run.
            if (!TextIsContainingTermToBeHighlighted(text, textToBeHighlighted))
            {
                AddPartToTextBlock(textBlock, text);
                return;
            }

            // Example: text "Cat and cat" with term "cat" gives the pieces "Cat", " and " and
            // "cat"; the first and last equal the term ignoring case and are highlighted.
            foreach (var textPart in SplitTextIntoTermAndNotTermParts(text, textToBeHighlighted))
            {
                AddPartToTextBlockAndHighlightIfNecessary(textBlock, textToBeHighlighted, textPart, SearchHighlightBrush);
            }
        }

        private static bool TextIsContainingTermToBeHighlighted(string text, string textToBeHighlighted)
        {
            return text.ContainsIgnoreCase(textToBeHighlighted);
        }

        private static void AddPartToTextBlockAndHighlightIfNecessary(TextBlock textBlock, string textToBeHighlighted, string textPart, Brush highlightBrush)
        {
            // Regex.Split returns matches and gaps alike as plain strings, so each piece is
            // classified again by comparing it with the term.
            if (textToBeHighlighted.EqualsIgnoreCase(textPart))
            {
                AddHighlightedPartToTextBlock(textBlock, textPart, highlightBrush);
            }
            else
            {
                AddPartToTextBlock(textBlock, textPart);
            }
        }

        private static void AddPartToTextBlock(TextBlock textBlock, string part)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part
            });
        }

        private static void AddHighlightedPartToTextBlock(TextBlock textBlock, string part, Brush highlightBrush)
        {
            textBlock.Inlines.Add(new Run
            {
                Text = part,
                FontWeight = FontWeights.Bold,
                Foreground = highlightBrush
            });
        }

        private static IEnumerable<string> SplitTextIntoTermAndNotTermParts(string text, string term)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The capturing group makes Regex.Split keep the matched text in its result, and
                // Regex.Escape makes characters such as "." in the term match literally. The empty
                // strings that Split produces when a match is at either end, or when two matches
                // touch, are filtered out.
                return Regex.Split(text, "(" + Regex.Escape(term) + ")", RegexOptions.IgnoreCase)
                            .Where(p => p != string.Empty).ToList();
            }

            return new List<string>
            {
                string.Empty
            };
        }
    }
}
