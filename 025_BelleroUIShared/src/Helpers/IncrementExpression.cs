/*
 * Splits a name such as "Tag1.5" into literal segments and numeric slots, and produces the name
 * advanced by a chosen number of steps. Parsing is lazy: the first enumeration or ToString builds
 * the element list once and caches it. It cuts the text at separators and moves any trailing
 * number of each segment into an ExpressionValue. The binding type picks which separator's
 * preceding number starts with Increment 1. Callers may set other increments on the enumerated
 * values, and these changes raise Incremented. NextString rebuilds the text from advanced copies
 * of the values.
 */
namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class IncrementExpression : IEnumerable<object>
    {
        /// <summary>
        /// These characters end a segment, and the number just before one of them becomes a slot.
        /// </summary>
        private static readonly char[] Separators = { '.', '[', ']', ',' };
        /// <summary>
        /// Separators are searched for from this position on. Text before it stays in the first
        /// segment, so its separators never split.
        /// </summary>
        private readonly int _startIndex;
        /// <summary>
        /// Position of the separator whose preceding number starts with Increment 1; -1 means there
        /// is none.
        /// </summary>
        private int _defaultIndex;
        private IList<object> _elements;
        /// <summary>
        /// Set only for the GraphicObject binding. When it is present, only these positions split
        /// the text, together with a separator that is the last character.
        /// </summary>
        private List<int> _graphicObjectIncrementIndexes;

        public IncrementExpression(string expression, int startIndex = 0, string bindingType = null)
        {
            Text = expression;
            // -1 turns off the binding-type default whatever bindingType says: no slot gets an
            // automatic increment and the graphic-object split rule is not applied.
            if (startIndex == -1)
            {
                _startIndex = 0;
                _defaultIndex = -1;
            }
            else
            {
                _startIndex = startIndex;
                SetDefaultIndex(bindingType);
            }
        }

        public event EventHandler Incremented;

        public string Text { get; }

        public IEnumerator<object> GetEnumerator()
        {
            // Parses on first use only. Later enumerations return the same cached ExpressionValue
            // objects, so increments set on them persist.
            Parse();
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public string NextString(uint nextCount)
        {
            // Advances each slot by its Increment times nextCount. The copies have no parent, so
            // this never raises Incremented. For example, "Tag1.5" with the Variable binding gives
            // "Tag3.5" for nextCount 2.
            return ConvertToString(EnumerateNextElements(null, nextCount));
        }

        public override string ToString()
        {
            Parse();
            return ConvertToString(_elements);
        }

        internal void RaiseIncremented()
        {
            Incremented?.Invoke(this, EventArgs.Empty);
        }

        private static string ConvertToString(IEnumerable<object> elements)
        {
            var sb = new StringBuilder();
            foreach (var element in elements)
            {
                if (element is ExpressionText item)
                {
                    sb.Append(item.Text);
                }
                else if (element is ExpressionValue expressionValue && expressionValue.Value.HasValue)
                {
                    // Slots with no number add nothing, so an empty slot leaves only the text
                    // around it.
                    sb.Append(expressionValue.StringValue);
                }
            }

            return sb.ToString();
        }

        private static bool IsNumberToken(char c)
        {
            // A minus counts so that a negative number is taken whole; TrimLastNumbers accepts it
            // only in front of digits.
            return c >= '0' && c <= '9' || c == '-';
        }

        private static bool IsSeparator(char c)
        {
            return Separators.Contains(c);
        }

        /// <summary>
        /// Splits trailing digits, with at most one minus directly before them, off the end of
        /// input. It returns the rest and the number text, or null when there is no number. For
        /// example, "Item-12" returns "Item" with "-12", and "Item-" returns "Item-" with null.
        /// </summary>
        private static string TrimLastNumbers(string input, out string value)
        {
            var end = input.Length;
            value = null;
            var numbers = new StringBuilder();
            while (end > 0)
            {
                if (!IsNumberToken(input[end - 1]) || (input[end - 1] == '-' && numbers.Length == 0))
                {
                    break;
                }

                numbers.Insert(0, input[end - 1]);
                end--;
                // A minus ends the number, so "A1-2" yields "-2" and leaves "A1".
                if (input[end] == '-')
                {
                    break;
                }
            }

            if (numbers.Length > 0)
            {
                value = numbers.ToString();
            }

            return input.Substring(0, end);
        }

        private IEnumerable<object> EnumerateNextElements(IncrementExpression expression, uint nextCount)
        {
            using var enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;

                if (current is ExpressionText)
                {
                    yield return current;
                }
                else if (current is ExpressionValue expressionValue)
                {
                    // Each slot is replaced by an advanced copy, while literal segments pass
                    // through unchanged.
                    yield return expressionValue.Next(expression, nextCount);
                }
            }
        }

        private int GetNextSeparatorIndex(int startIndex)
        {
            var nextSeparatorIndex = Text.IndexOfAny(Separators, startIndex);
            // For graphic objects, a separator that is not in the recorded list is skipped and the
            // search goes on from the next character, unless that separator is the last character
            // of the text.
            if (this._graphicObjectIncrementIndexes != null &&
                nextSeparatorIndex > -1 &&
                !this._graphicObjectIncrementIndexes.Contains(nextSeparatorIndex) &&
                nextSeparatorIndex + 1 < Text.Length)
            {
                nextSeparatorIndex = this.GetNextSeparatorIndex(nextSeparatorIndex + 1);
            }

            if (nextSeparatorIndex < 0)
            {
                // When no separator follows, the segment runs to the end of the text.
                nextSeparatorIndex = Text.Length;
            }

            return nextSeparatorIndex;
        }

        private int GetNextSourceIndex(int startIndex)
        {
            // Skips a run of adjacent separators such as "].", so the next search starts at real
            // content.
            for (var i = startIndex; i < Text.Length; i++)
            {
                if (!IsSeparator(Text[i]))
                {
                    return i;
                }
            }

            return Text.Length;
        }

        private void Parse()
        {
            if (_elements != null)
            {
                return;
            }

            _elements = ParseExpression();
        }

        private IList<object> ParseExpression()
        {
            // Empty or null text gives no elements, so ToString returns an empty string.
            if (string.IsNullOrEmpty(Text))
            {
                return new object[0];
            }

            var startIndex = _startIndex;
            var startExpression = 0;
            var elements = new List<object>();
            var index = 0;
            // Each pass emits a literal segment and then a slot for the number that ends that
            // segment, even when there is no number.
            while (startIndex < Text.Length)
            {
                index = GetNextSeparatorIndex(startIndex);

                var stringWithoutIncrements = TrimLastNumbers(
                    Text.Substring(startExpression, index - startExpression),
                    out var value);

                elements.Add(new ExpressionText(stringWithoutIncrements));

                // '0' marks a slot at the end of the text. It is not '[' or '.', so such a slot
                // never keeps leading zeros.
                var nextSeparator = '0';
                if (index < Text.Length)
                {
                    nextSeparator = Text[index];
                }

                var element = new ExpressionValue(value, this, nextSeparator);
                if (index == _defaultIndex)
                {
                    // Setting the increment here already raises Incremented on this expression,
                    // during the first parse.
                    element.Increment = 1;
                }

                elements.Add(element);
                startIndex = GetNextSourceIndex(index);

                // The next segment begins at the separator itself. For example, "a[1]" parses to
                // "a", an empty slot, "[", 1 and "]".
                startExpression = index;
            }

            // The loop ended on trailing separators, as in "a[1]", so they are kept as a final
            // literal.
            if (index < Text.Length)
            {
                elements.Add(new ExpressionText(Text.Substring(index)));
            }
            else if (elements.Count > 2 && elements[elements.Count - 1] is ExpressionValue lastValue && !lastValue.Value.HasValue)
            {
                // A trailing empty slot is dropped only when more than two elements exist, so a
                // lone "Tag" keeps its single empty slot.
                elements.RemoveAt(elements.Count - 1);
            }

            return elements;
        }

        private void SetDefaultIndex(string bindingType)
        {
            _defaultIndex = -1;
            // Only these binding types get an automatic increment. Any other value, including
            // null, leaves _defaultIndex at -1.
            switch (bindingType)
            {
                case "Variable":
                case "LocalVariable":
                    SetVariableDefaultIndex();
                    break;
                case "GraphicObject":
                    SetGraphicObjectDefaultIndex();
                    SetIncrementIndexes();
                    break;
                case "Recipe":
                    SetRecipeDefaultIndex();
                    break;
            }
        }

        private void SetGraphicObjectDefaultIndex()
        {
            // Searches the whole text and not from _startIndex, so the first ']' wins over any
            // dot.
            var lastPropertyElement = Text.IndexOf(']');
            if (lastPropertyElement > -1)
            {
                _defaultIndex = lastPropertyElement;
                return;
            }

            var graphicObjectIncrement = Text.IndexOf('.', _startIndex);
            if (graphicObjectIncrement > -1)
            {
                _defaultIndex = graphicObjectIncrement;
            }
        }

        private void SetIncrementIndexes()
        {
            // Records the first dot at or after _startIndex and the first ']' as the only split
            // points. Without such a dot the list stays null and every separator splits.
            var graphicObjectIncrement = Text.IndexOf('.', _startIndex);
            if (graphicObjectIncrement > -1)
            {
                _graphicObjectIncrementIndexes = new List<int> { graphicObjectIncrement };
                var lastPropertyElement = Text.IndexOf(']');
                if (lastPropertyElement > -1)
                {
                    _graphicObjectIncrementIndexes.Add(lastPropertyElement);
                }
            }
        }

        private void SetRecipeDefaultIndex()
        {
            // The number before the last dot is incremented, however many dots come before it.
            var lastDotIndex = Text.LastIndexOf('.');

            if (lastDotIndex > -1)
            {
                _defaultIndex = lastDotIndex;
            }
        }

        private void SetVariableDefaultIndex()
        {
            var dotIndex = Text.IndexOf('.', _startIndex);

            if (dotIndex > -1)
            {
                _defaultIndex = dotIndex;
                // A ']' before the dot moves the default to it, so "Arr[3].Val" increments the 3.
                var propertyElementIndex = Text.Substring(0, dotIndex).LastIndexOf(']');
                if (propertyElementIndex > -1)
                {
                    _defaultIndex = propertyElementIndex;
                }
            }
        }
    }
}
