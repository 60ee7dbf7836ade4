/*
 * Wraps a piece of text, possibly null, in an immutable object whose ToString returns it
 * unchanged.
 */
namespace Domain.Core.PropertySystem
{
    public class LangTextValue
    {
        public string Text { get; }

        public LangTextValue(string text)
        {
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
