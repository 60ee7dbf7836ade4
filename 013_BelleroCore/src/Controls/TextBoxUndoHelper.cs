/*
 * Replaces the whole text of a TextBox through a text range and a declared change block, reaching
 * internal WPF members by reflection: the start of the first line, the end of the last line and
 * the range's change block. Each MethodInfo is looked up once and cached in a static field. If the
 * box reports no lines or anything in the reflective path throws, the text is replaced by
 * selecting everything and overwriting the selection.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Bellero.Core.Controls
{
    internal static class TextBoxUndoHelper
    {
        private static MethodInfo _startPointerMethod;
        private static MethodInfo _endPointerMethod;
        private static MethodInfo _declareChangeBlockMethod;

        public static void SetTextAndAddToUndoStack(this TextBox textBox, string text, int caretIndex)
        {
            int lineCount = textBox.LineCount;

            if (lineCount <= 0)
            {
                SetBySelection(textBox, text);
                return;
            }

            try
            {
                TextPointer start = GetStartPointer(textBox);
                if (start == null) SetBySelection(textBox, text);

                TextPointer end = GetEndPointer(textBox, lineCount);
                if (end == null) SetBySelection(textBox, text);

                TextRange range = new TextRange(start, end);

                // The replacement and the caret update both happen while the change block is open;
                // disposing it at the end of the using closes the block.
                using (DeclareChangeBlock(range))
                {
                    range.Text = text;
                    SetCaretIndex(textBox, caretIndex);
                }
            }
            catch (Exception)
            {
                SetBySelection(textBox, text);
            }
        }

        private static void SetCaretIndex(TextBox textBox, int caretIndex)
        {
            // A negative caret index leaves the caret wherever the replacement put it.
            if (caretIndex >= 0) textBox.CaretIndex = caretIndex;
        }

        private static void SetBySelection(TextBox textBox, string text)
        {
            textBox.SelectAll();
            textBox.SelectedText = text;
        }

        private static TextPointer GetStartPointer(TextBox textBox)
        {
            if (_startPointerMethod == null)
            {
                _startPointerMethod = typeof(TextBox).GetMethod("GetStartPositionOfLine",
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
            }

            return _startPointerMethod?.Invoke(textBox, new object[] { 0 }) as TextPointer;
        }

        private static TextPointer GetEndPointer(TextBox textBox, int lineCount)
        {
            if (_endPointerMethod == null)
            {
                _endPointerMethod = typeof(TextBox).GetMethod("GetEndPositionOfLine",
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
            }

            return _endPointerMethod?.Invoke(textBox, new object[] { lineCount - 1 }) as TextPointer;
        }

        private static IDisposable DeclareChangeBlock(TextRange range)
        {
            if (_declareChangeBlockMethod == null)
            {
                _declareChangeBlockMethod = typeof(TextRange).GetMethod("DeclareChangeBlock",
                    BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }

            return _declareChangeBlockMethod?.Invoke(range, null) as IDisposable;
        }
    }
}
