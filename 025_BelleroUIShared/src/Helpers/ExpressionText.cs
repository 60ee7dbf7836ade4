/*
 * Literal part of an IncrementExpression, which is kept unchanged when the expression is advanced
 * and printed as is.
 */
namespace Bellero.UI.Shared.Helpers
{
    public class ExpressionText
    {
        public ExpressionText(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
