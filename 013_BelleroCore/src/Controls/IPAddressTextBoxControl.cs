using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Bellero.Shared.Extensions;

// ReSharper disable once CheckNamespace
namespace Bellero.Core.Controls
{
    /// <summary>
    /// The ip address text box control.
    /// </summary>
    public class IPAddressTextBoxControl : TextBox
    {
        /// <summary>
        /// The maximum octat value.
        /// </summary>
        private static readonly int MAX_OCTAT_VALUE = 255;

        /// <summary>
        /// The maximum octat value length.
        /// </summary>
        private static readonly int MAX_OCTAT_VALUE_LENGTH = 3;

        /// <summary>
        /// The maximum octat count.
        /// </summary>
        private static readonly int MAX_OCTAT_COUNT = 4;

        /// <summary>
        /// The ascii start.
        /// </summary>
        private static readonly int ASCII_START = 47;

        /// <summary>
        /// The ascii end.
        /// </summary>
        private static readonly int ASCII_END = 58;

        /// <summary>
        /// The IsValidValueProperty
        /// </summary>
        public static readonly DependencyPropertyKey IsValidValueProperty = DependencyProperty.RegisterReadOnly("IsValidValue", typeof(bool), typeof(IPAddressTextBoxControl), new PropertyMetadata(true, IsValidValuePropertyChangedCallback));

        /// <summary>
        /// The text data property.
        /// </summary>
        public static readonly DependencyProperty TextDataProperty = DependencyProperty.Register(nameof(TextData), typeof(string), typeof(IPAddressTextBoxControl), new PropertyMetadata("127.0.0.1", TextDataPropertyChangedCallback));

        /// <summary>
        /// The clip invalid value property.
        /// </summary>
        public static readonly DependencyProperty ClipInvalidValueProperty = DependencyProperty.Register(nameof(ClipInvalidValue), typeof(bool), typeof(IPAddressTextBoxControl), new PropertyMetadata(false));

        /// <summary>
        /// The default selection brush.
        /// </summary>
        private readonly Brush _defaultSelectionBrush;

        /// <summary>
        /// Initializes static members of the <see cref="IPAddressTextBoxControl"/> class.
        /// </summary>
        static IPAddressTextBoxControl()
        {
            // Ties the control to a default style keyed on this type, so it takes its look from a
            // theme style rather than TextBox's template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IPAddressTextBoxControl), new FrameworkPropertyMetadata(typeof(IPAddressTextBoxControl)));
        }

        /// <summary>
        /// The invalid value selection brush.
        /// </summary>
        private readonly Brush _invalidValueSelectionBrush = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// Initializes a new instance of the <see cref="IPAddressTextBoxControl"/> class.
        /// </summary>
        public IPAddressTextBoxControl()
        {
            // Copy is always cancelled, so selected text never leaves the box through the
            // clipboard.
            DataObject.AddCopyingHandler(this, (_, args) => args.CancelCommand());
            // Pasted text goes through PasteHandler and is cleaned up there; the built-in paste is
            // cancelled inside it.
            DataObject.AddPastingHandler(this, PasteHandler);

            this.Text = this.TextData ?? "0.0.0.0";

            // Captured after construction so the selection colour can be restored when
            // IsValidValue goes back to true.
            this._defaultSelectionBrush = this.SelectionBrush;
        }

        /// <inheritdoc/>
        protected override void OnInitialized(EventArgs e)
        {
            // Turning off the input method keeps composed (IME) text out of the box, so only key
            // presses and OnTextInput digits reach it.
            InputMethod.SetIsInputMethodEnabled(this, false);
            base.OnInitialized(e);
        }

        /// <summary>
        /// Gets a value indicating whether the IP address is valid.
        /// </summary>
        public bool IsValidValue
        {
            // Read goes through the public DependencyProperty of the key, but the write below
            // needs the key itself because the property is read-only.
            get { return (bool) this.GetValue(IsValidValueProperty.DependencyProperty); }
            protected set { this.SetValue(IsValidValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text data.
        /// </summary>
        public string TextData
        {
            get { return (string) this.GetValue(TextDataProperty); }
            set { this.SetValue(TextDataProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether non valid IP addresses are to be accepted.
        /// </summary>
        public bool ClipInvalidValue
        {
            get { return (bool) this.GetValue(ClipInvalidValueProperty); }
            set { this.SetValue(ClipInvalidValueProperty, value); }
        }

        /// <summary>
        /// The make IPv4 format.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The string representing formatted string representation of IPv4 address.<see cref="string"/>.
        /// </returns>
        public static string MakeIpv4Format(string value)
        {
            // A null value gives an empty string; any value that isn't four dot-separated integers
            // is returned unchanged.
            var octats = value?.Split('.');
            if (octats == null)
            {
                return string.Empty;
            }

            // Only a four-part value is normalised; "1.2.3" comes back as "1.2.3".
            if (octats.Length != MAX_OCTAT_COUNT)
            {
                return value;
            }

            var octets = new List<string>();
            foreach (var octat in octats)
            {
                if (octat.TryParseToInt32(out var octatValue))
                {
                    octets.Add(Convert.ToString(octatValue, CultureInfo.InvariantCulture));
                }
                else
                {
                    return value;
                }
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Join(".", octets));
            return stringBuilder.ToString();
        }

        /// <inheritdoc/>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // A disabled box still raises this event; marking it handled keeps the context menu
            // from opening.
            if (!this.IsEnabled)
            {
                e.Handled = true;
            }

            base.OnContextMenuOpening(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Both neighbours of the caret are read below, so the caret must sit strictly inside
            // the text.
            if (this.CaretIndex <= 0 || this.CaretIndex >= this.Text.Length)
            {
                return;
            }

            // Pulls a click on a dot that follows a space back one character; the mirror case
            // pushes it past the space that follows a dot.
            if (this.Text[this.CaretIndex] == '.' && this.Text[this.CaretIndex - 1] == ' ')
            {
                this.CaretIndex -= 1;
            }
            else if (this.Text[this.CaretIndex - 1] == '.' && this.Text[this.CaretIndex] == ' ')
            {
                this.CaretIndex += 1;
            }
        }

        /// <inheritdoc/>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Pads missing dots before any key is handled, so the octet helpers below always see
            // at least three dots.
            this.OnPreviewKeyEntered();
            switch (e.Key)
            {
                case Key.Return:
                    this.CommitInput();
                    break;
                case Key.Delete:
                    this.OnPreviewDeleteKeyDown(ref e);
                    break;
                case Key.Back:
                    this.OnPreviewBackKeyDown(ref e);
                    break;
                case Key.Tab:
                case Key.Decimal:
                case Key.OemPeriod:
                    // Tab, keypad decimal and period all jump between octets; Shift moves
                    // backwards. The event is handled, so Tab never moves focus out of the box and
                    // no dot is typed.
                    this.MoveToDifferentOctet(e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
                    // Selects whichever octet the caret ended in, which is also the invalid octet
                    // when the move was refused.
                    this.SelectOctet(GetCurrentOctet(this.Text, this.CaretIndex));
                    e.Handled = true;
                    break;
                case Key.Space:
                    // Spaces are never inserted.
                    e.Handled = true;
                    break;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <inheritdoc/>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // While the context menu is open focus moves to it; committing then would run on
            // half-edited text. Empty text is left uncommitted.
            if ((this.ContextMenu?.IsOpen ?? false) || string.IsNullOrEmpty(this.Text))
            {
                return;
            }

            this.CommitInput();

            base.OnPreviewLostKeyboardFocus(e);
        }

        /// <summary>
        /// Record user commits, remove trailing periods and dots
        /// </summary>
        private void CommitInput()
        {
            if (this.Text.All(x => x == ' ' || x == '.' || x == '0'))
            {
                this.Text = "0.0.0.0";
            }

            var validValue = MakeIpv4Format(Regex.Replace(this.Text, @"\s+", string.Empty));

            // Nothing to push when the raw text already equals the committed value.
            if (Equals(this.Text, this.TextData))
            {
                return;
            }

            // Reverts the text when normalising gives back the current TextData, or when
            // ClipInvalidValue is set and the value is not four byte-sized parts.
            if (Equals(validValue, this.TextData) || (this.ClipInvalidValue && !IsValidIp(validValue)))
            {
                this.Text = this.TextData;
            }
            else
            {
                // SetCurrentValue keeps any binding on TextData in place; the explicit
                // UpdateSource pushes the value at once instead of waiting for the binding's
                // trigger.
                this.SetCurrentValue(TextDataProperty, validValue);
                this.GetBindingExpression(TextDataProperty)?.UpdateSource();
            }
        }

        /// <summary>
        /// Returns ip is valid or not
        /// </summary>
        /// <param name="input">
        /// The input.
        /// </param>
        /// <returns>
        /// Boolean indicates true when the ip is valid ex: 0.0.0.0
        /// </returns>
        private static bool IsValidIp(string input)
        {
            var octets = input.Split('.');
            if (octets.Length != MAX_OCTAT_COUNT)
                return false;

            // Each of the four parts must parse as a byte, so each must be 0 to 255.
            return octets.All(p => p.TryParseToByte(out var _));
        }

        /// <inheritdoc/>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only text that parses as an integer gets through; letters and punctuation are
            // swallowed here.
            e.Handled = !e.Text.TryParseToInt32(out var _);
            // not a valid input so make event handled and return;
            if (e.Handled)
            {
                return;
            }

            // With no selection, the digit may not grow an octet past three characters.
            if (this.SelectionLength == 0)
            {
                var currentBounds = GetCurrentOctetBounds(this.Text, this.CaretIndex);

                // A negative width means no dot was found after the caret while the caret is at 0;
                // nothing is checked then.
                if (currentBounds.Item2 - currentBounds.Item1 < 0)
                {
                    return;
                }

                // 3 chars already in current octet
                if (this.Text.Substring(currentBounds.Item1, currentBounds.Item2 - currentBounds.Item1).Trim().Length == MAX_OCTAT_VALUE_LENGTH)
                {
                    // With a full octet and the caret at or next to its end, typing spills into
                    // the next octet, or is refused in the last one.
                    if (currentBounds.Item2 - this.CaretIndex < 2)
                    {
                        if (this.Text.Length == currentBounds.Item2)
                        {
                            e.Handled = true;
                        }
                        else
                        {
                            this.CaretIndex = currentBounds.Item2 + 1;
                        }
                    }
                }

                // Bounds are taken again because the caret may just have moved into the next
                // octet.
                currentBounds = GetCurrentOctetBounds(this.Text, this.CaretIndex);

                // 3 chars already in current octet or invalid octet bounds
                if (currentBounds.Item2 - currentBounds.Item1 < 0 || this.Text.Substring(currentBounds.Item1, currentBounds.Item2 - currentBounds.Item1).Trim().Length == MAX_OCTAT_VALUE_LENGTH)
                {
                    e.Handled = true;
                }
            }
            else
            {
                // if some octets are selected when pressing key event remove the characters and reduce '.'
                var result = new StringBuilder(this.Text);
                var startIndex = this.SelectionStart;
                result.Remove(this.SelectionStart, this.SelectionLength);

                // get the '.' count
                var count = result.ToString().Count(x => x == '.');

                // if '.' count less than 3 then append '.' till count becomes 3
                if (count < MAX_OCTAT_VALUE_LENGTH)
                {
                    for (var i = 0; i < MAX_OCTAT_VALUE_LENGTH - count; i++)
                    {
                        result.Append(".");
                    }
                }

                this.Text = result.ToString();
                this.CaretIndex = startIndex;
            }

            // Runs for accepted digits; handled input is dropped by the base TextBox.
            base.OnTextInput(e);
        }

        /// <summary>
        /// The get current octet.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="caretIndex">
        /// The caret index.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int GetCurrentOctet(string address, int caretIndex)
        {
            var index = 0;
            var periodCount = 0;

            foreach (var period in address)
            {
                if (index >= caretIndex)
                {
                    break;
                }

                if (period == '.')
                {
                    periodCount++;
                }

                index++;
            }

            return periodCount;
        }

        /// <summary>
        /// The get current octet bounds.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="currentPosition">
        /// The current position.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/>.
        /// </returns>
        private static Tuple<int, int> GetCurrentOctetBounds(string address, int currentPosition)
        {
            // Start is just past the last dot before the position; end is the first dot at or
            // after it, or the text length.
            var startIndex = 0;
            var endIndex = 0;
            var index = 0;

            foreach (var period in address)
            {
                if (index < currentPosition && period == '.')
                {
                    startIndex = index + 1;
                }
                else if (period == '.')
                {
                    endIndex = index;
                    break;
                }

                index++;
            }

            // End stays 0 when no dot follows; then the octet runs to the end, except at position
            // 0, where (0, 0) is returned.
            if (endIndex == 0 && currentPosition != 0)
            {
                endIndex = address.Length;
            }

            return Tuple.Create(startIndex, endIndex);
        }

        /// <summary>
        /// The is valid value property changed callback.
        /// </summary>
        /// <param name="dependencyObject">
        /// The dependency object.
        /// </param>
        /// <param name="dependencyPropertyChangedEventArgs">
        /// The dependency property changed event args.
        /// </param>
        private static void IsValidValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is IPAddressTextBoxControl ipAddressTextBoxControl)
            {
                // Turns the selection red while the value is invalid, back to the captured brush
                // when it is valid.
                ipAddressTextBoxControl.SelectionBrush = (bool) dependencyPropertyChangedEventArgs.NewValue ? ipAddressTextBoxControl._defaultSelectionBrush : ipAddressTextBoxControl._invalidValueSelectionBrush;
            }
        }

        /// <summary>
        /// The text data property changed callback.
        /// </summary>
        /// <param name="dependencyObject">
        /// The dependency object.
        /// </param>
        /// <param name="dependencyPropertyChangedEventArgs">
        /// The dependency property changed event args.
        /// </param>
        private static void TextDataPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is IPAddressTextBoxControl ipAddressTextBoxControl))
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.NewValue == null)
            {
                ipAddressTextBoxControl.Text = string.Empty;
                return;
            }

            var propertyValue = dependencyPropertyChangedEventArgs.NewValue.ToString();
            ipAddressTextBoxControl.Text = string.IsNullOrEmpty(propertyValue) ? "0.0.0.0" : propertyValue;
        }

        /// <summary>
        /// The validate and get adjusted address.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="adjustedAddress">
        /// The adjusted address.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        private static int ValidateAndGetAdjustedAddress(string address, out string adjustedAddress)
        {
            // Returns -1 when valid, the index of the first bad octet, 0 with a null output for
            // characters other than digits, spaces and dots, or 3 with a null output for more than
            // three dots.
            var indexValue = -1;
            adjustedAddress = null;
            var dotCount = 0;

            // First loop is to check whether entered address is in number format
            // and to get the count of '.' in address
            foreach (var character in address)
            {
                if (character == ' ' || character == '.')
                {
                    // valid format
                }
                else if (character <= ASCII_START || character >= ASCII_END)
                {
                    // not a number input
                    return 0;
                }

                if (character == '.')
                {
                    dotCount++;
                }
            }

            // if dot count is more than the expected dot count i.e. 3 then return fixed size for the call back function
            if (dotCount > MAX_OCTAT_VALUE_LENGTH)
            {
                // fixed size
                return MAX_OCTAT_VALUE_LENGTH;
            }

            // if the dot count is less than expected dot count then append dots in the address
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(address);
            // Pads to three dots so the split below always gives at least four parts; "10.1"
            // becomes "10.1..".
            for (var i = 0; i < MAX_OCTAT_VALUE_LENGTH - dotCount; i++)
            {
                stringBuilder.Append(".");
            }

            if (!string.IsNullOrEmpty(stringBuilder.ToString()))
            {
                address = stringBuilder.ToString();
            }

            // Second loop is to check for validity of the octets in the address provided
            var octats = address.Split('.').ToArray();

            // octats number should be fixed size (max_octat_count == 4)
            var stringBuilder1 = new StringBuilder(16);
            for (var i = 0; i < MAX_OCTAT_COUNT; i++)
            {
                ushort numericValue = 0;
                var octat = octats[i].Trim();

                if (string.IsNullOrEmpty(octat) || !octat.TryParseToUInt16(ref numericValue) || numericValue > MAX_OCTAT_VALUE)
                {
                    // find the first occorance of invalid octat
                    if (indexValue == -1)
                    {
                        indexValue = i;
                    }
                }

                // frame the numeric value
                stringBuilder1.Append(numericValue.ToString());
                stringBuilder1.Append(".");
            }

            adjustedAddress = stringBuilder1.ToString().TrimEnd('.');
            return indexValue;
        }

        /// <summary>
        /// The move to previous octet.
        /// </summary>
        /// <param name="moveToPrevious">
        /// The move to previous.
        /// </param>
        private void MoveToDifferentOctet(bool moveToPrevious)
        {
            // Octet index of the caret, used to pick the next or previous octet.
            var octetIndex = this.Text.Substring(0, this.CaretIndex).Count(x => x == '.');

            // validate the entered text before moving
            var value = ValidateAndGetAdjustedAddress(this.Text, out var adjustedAddress);

            // if address is valid then move to next/previous octet
            if (value == -1)
            {
                this.IsValidValue = true;
                this.Text = adjustedAddress;

                // move to next position
                if (octetIndex < MAX_OCTAT_VALUE_LENGTH && moveToPrevious == false)
                {
                    this.SelectOctet(octetIndex + 1);
                }
                else if (octetIndex > 0 & moveToPrevious)
                {
                    this.SelectOctet(octetIndex - 1);
                }

                return;
            }

            // if address is not valid then do not move to next octet
            this.IsValidValue = false;
            this.SelectOctet(value);
        }

        /// <summary>
        /// The on preview back key down.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnPreviewBackKeyDown(ref KeyEventArgs e)
        {
            var caretIndex = this.CaretIndex;

            if (this.SelectionLength > 0)
            {
                var result = new StringBuilder(this.Text);
                result.Remove(this.SelectionStart, this.SelectionLength);

                // After removing a selection the caret goes to where the selection started.
                var startIndex = this.SelectionStart;

                // get the '.' count
                var count = result.ToString().Count(x => x == '.');

                // if '.' count less than 3 then append '.' till count becomes MAX_OCTAT_SIZE_IN_ADDRESS
                if (count < MAX_OCTAT_VALUE_LENGTH)
                {
                    for (var i = 0; i < MAX_OCTAT_VALUE_LENGTH - count; i++)
                    {
                        result.Append(".");
                    }
                }

                this.Text = result.ToString();
                this.CaretIndex = startIndex;
                e.Handled = true;
            }

            // move to previous octet
            else if (this.CaretIndex > 1)
            {
                // Backspace right after a dot only steps over the dot rather than deleting it, so
                // octets are never merged this way.
                if (this.Text[this.CaretIndex - 1] != '.' || this.SelectionLength != 0)
                {
                    return;
                }

                caretIndex--;

                // mark the event handled to hold at the current octet
                this.CaretIndex = caretIndex < 0 ? 0 : caretIndex;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The on preview delete key down.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnPreviewDeleteKeyDown(ref KeyEventArgs e)
        {
            if (this.SelectionLength > 0)
            {
                var result = new StringBuilder(this.Text);
                result.Remove(this.SelectionStart, this.SelectionLength);
                // As with Backspace, the selection is removed and dots padded back to three.
                var startIndex = result.Length;

                // get the '.' count
                var count = result.ToString().Count(x => x == '.');

                // if '.' count less than 3 then append '.' till count becomes 3
                if (count < MAX_OCTAT_VALUE_LENGTH)
                {
                    for (var i = 0; i < MAX_OCTAT_VALUE_LENGTH - count; i++)
                    {
                        result.Append(".");
                    }
                }

                this.Text = result.ToString();
                this.CaretIndex = startIndex;
            }
            else if (this.CaretIndex == this.Text.Length)
            {
                // if the user at the end of the address then do not let me backword delete
                e.Handled = true;
            }
        }

        /// <summary>
        /// The on preview key entered.
        /// </summary>
        private void OnPreviewKeyEntered()
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Text = "0.0.0.0";
                return;
            }

            var count = this.Text.Count(x => x == '.');
            if (count >= MAX_OCTAT_VALUE_LENGTH)
            {
                return;
            }

            var stringBuilder = new StringBuilder();
            for (var i = 0; i < MAX_OCTAT_VALUE_LENGTH - count; i++)
            {
                stringBuilder.Append(".");
            }

            this.Text += stringBuilder.ToString();
        }

        /// <summary>
        /// The paste handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="dataObjectPastingEventArgs">
        /// The data object pasting event args.
        /// </param>
        private void PasteHandler(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            // The built-in paste is always cancelled; this handler writes Text itself.
            dataObjectPastingEventArgs.CancelCommand();
            // Reads the clipboard directly instead of the pasted data object.
            var value = ValidateAndGetAdjustedAddress(Clipboard.GetText(), out var adjustedAddress);

            // copied text is valid
            if (value == -1)
            {
                // text is applicable for paste
                this.Text = adjustedAddress;
                this.IsValidValue = true;
            }
            else
            {
                // Characters other than digits, spaces and dots only flag the value as invalid and
                // leave the text alone.
                if (value == 0 && adjustedAddress == null)
                {
                    // copied text is not applicable for paste
                    this.IsValidValue = false;
                    return;
                }

                // copied text has minor errors fix them and assign
                if (value > -1 && !string.IsNullOrWhiteSpace(adjustedAddress))
                {
                    this.Text = adjustedAddress;
                    this.SelectOctet(value);
                    this.IsValidValue = false;
                }
            }
        }

        /// <summary>
        /// The select octet.
        /// </summary>
        /// <param name="octet">
        /// The octet.
        /// </param>
        private void SelectOctet(int octet)
        {
            // Only octets 0 to 3 can be selected; -1 or out-of-range indexes do nothing.
            if (octet <= -1 || octet >= MAX_OCTAT_COUNT)
            {
                return;
            }

            var octets = this.Text.Split('.');
            var selectionStartIndex = 0;

            if (octet == 0)
            {
                this.SelectionStart = 0;
            }
            else
            {
                for (var i = 0; i < octet; i++)
                {
                    selectionStartIndex += octets[i].Length;
                }

                selectionStartIndex += octet;
                this.SelectionStart = selectionStartIndex > this.Text.Length ? this.Text.Length : selectionStartIndex;
            }

            // The last octet is selected to the end of the text.
            if (octet == MAX_OCTAT_VALUE_LENGTH)
            {
                this.SelectionLength = this.Text.Length - this.SelectionStart;
                return;
            }

            // Each selection covers just the octet's characters.
            var selectionEndIndex = this.SelectionStart + octets[octet].Length;

            selectionEndIndex = selectionEndIndex > this.Text.Length ? this.Text.Length : selectionEndIndex < this.SelectionStart ? this.SelectionStart : selectionEndIndex;
            this.SelectionLength = selectionEndIndex - this.SelectionStart;
        }
    }
}
