/*
 * Holds one name/value pair, storing both strings exactly as passed to the constructor.
 */
namespace JaldeMex.SymbolSharing.M800Format
{
    public class M800Attribute
    {
        public string Name;
        public string Value;
        public M800Attribute(string WithName, string WithValue)
        {
            Name = WithName;
            Value = WithValue;
        }
    }
}
