/*
 * Contract for an identifier whose value is a readable, writable string.
 */
namespace MELSALIO.Swf
{
    public interface IId
    {
        string Value { get; set; }
    }
}
