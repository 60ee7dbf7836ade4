/*
 * Accepts only non-empty strings made of an optional positive number without leading zeros,
 * optionally followed by one star. For example "*", "3*" and "120" pass, while "0" and "*3" fail.
 */
using System.Text.RegularExpressions;

namespace Bellero.Core.PropertyInspector
{
    public class ColumnWidthPropertyEditorItem : SingleValuePropertyEditorItem
    {
        public ColumnWidthPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {}

        protected override bool IsValidValue(object value)
        {
            return value is string strValue && strValue.Length > 0 && StarSizePattern.IsMatch(strValue);
        }

        private static readonly Regex StarSizePattern = new Regex(@"^([1-9][0-9]*)?\*?$", RegexOptions.Compiled);
    }
}
