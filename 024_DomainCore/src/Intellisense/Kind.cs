namespace Domain.Core.Intellisense;

/// <summary>
/// Kind for provider use, [Provider]:[Kind:Xxx].
/// </summary>
public enum Kind
{
    /// <summary>
    /// None is the zero default when no kind is given.
    /// </summary>
    None = 0,

    Object = 1,

    Property = 2,
    Class,
    Device,
    Information,
    Obj,
    Text,
    Value,
    Variable
}
