/*
 * Typed payload view: reading casts the base Payload to T, which throws if the payload is another
 * type.
 */
namespace Domain.Core.TextScripting;

public class TextScriptMessage<T> : TextScriptMessage where T : class
{
    public new T Payload
    {
        get { return (T) base.Payload; }
        set { base.Payload = value; }
    }
}
