/*
 * A number editor whose Format follows the presentation type at construction and any later Format
 * attribute: "Hex" and "Oct" select those formats, and any other text, including null, means
 * decimal.
 */
using Bellero.Core.PropertyInspector;
using Bellero.ThemesShared.Controls;

namespace Bellero.Core.Device
{
    internal class FormattedNumberValueEditorPropertyItem : SingleValuePropertyEditorItem
    {
        private NumericFormatType _format;

        public NumericFormatType Format
        {
            get => _format;
            set => SetProperty(ref _format, value);
        }

        public FormattedNumberValueEditorPropertyItem(PropertyEditorItemContext editorItemContext)
            : base(editorItemContext)
        {
            SetFormat(PresentationType);
        }
        /// <summary>
        /// Only the Format attribute is handled here; its value is compared as text.
        /// </summary>
        protected override void SetPropertyAttributeValueOverride(string attributeName, object value)
        {
            if (attributeName == "Format")
            {
                SetFormat(value?.ToString());
            }
        }

        private void SetFormat(string format)
        {
                switch (format)
                {
                    case "Hex":
                        Format = NumericFormatType.Hex;
                        break;
                    case "Oct":
                        Format = NumericFormatType.Oct;
                        break;
                    default:
                        Format = NumericFormatType.Dec;
                        break;
                }

        }
    }
}
