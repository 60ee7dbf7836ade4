/*
 * Wraps a transformer's outcome: either a replacement Value, or the shared Ignore instance, which
 * is the only one with Skip set.
 */
namespace Domain.Core.Serialization;

public class TransformResult
{
    public static readonly TransformResult Ignore = new TransformResult(true);

    public TransformResult(object value)
    {
        this.Value = value;
    }

    private TransformResult(bool skip)
    {
        this.Skip = skip;
    }

    public bool Skip { get; }

    public object Value { get; }
}
