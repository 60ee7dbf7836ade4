namespace Domain.Core.PropertySystem;

/// <summary>
/// Defines a value will be serialized specially when converting to Lua code.
/// </summary>
public interface ILuaSerializableValue
{
    /// <summary>
    /// Called when converting to Lua code and produces the actually value to be serialized.
    /// </summary>
    object Serialize();
}
