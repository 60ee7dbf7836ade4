namespace MELSALIO.Swf.UI;

/// <summary>
/// Covariant in TResult, so a control returning a derived type fits where a base result is
/// expected.
/// </summary>
public interface IHaveResult<out TResult>
{
    // definition of a Result property of type TResult
    TResult Result { get; }
}
