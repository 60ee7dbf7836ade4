/*
 * Four visibility levels numbered 0 to 3; the default value is Public.
 */
namespace JaldeMex.SymbolSharing
{
    public enum FormatVisibility
    {
        Public = 0,
        Internal = 1,
        Protected = 2,
        Private = 3,
    }
}
