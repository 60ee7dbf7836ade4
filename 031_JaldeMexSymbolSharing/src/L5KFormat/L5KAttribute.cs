/*
 * Pairs an attribute name with its value; the constructor sets both public fields.
 */
namespace JaldeMex.SymbolSharing.L5KFormat
{
    public class L5KAttribute
    {
        public string Name;
        public string Value;
        public L5KAttribute(string WithName, string WithValue)
        {
            Name = WithName;
            Value = WithValue;
        }
    }
}
