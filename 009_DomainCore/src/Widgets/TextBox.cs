/*
 * Defines the text box value display, adding an asterisk-masking flag and a text mode to its base.
 */
using Domain.Core.ScreenDesign.System.Enums;

namespace Domain.Core.Widgets
{
    public class TextBox : ValueDisplayElementBase
    {
        internal TextBox(string name) : base(name, nameof(TextBox))
        {
        }

        public bool DisplayTextAsAsterisk
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Stored as an int in the property system.
        /// </summary>
        internal TextMode TextMode
        {
            // The cast is unchecked, so a stored int with no matching TextMode member comes back
            // as that raw number.
            get => (TextMode)GetPropertyValue<int>();
            set => SetPropertyValue((int)value);
        }
    }
}
