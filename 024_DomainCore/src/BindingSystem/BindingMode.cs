/*
 * Direction of a binding; None, OneWay and TwoWay are 0, 1 and 2, and later members continue from
 * 3.
 */
namespace Domain.Core.BindingSystem;

public enum BindingMode
{
    None = 0,
    OneWay = 1,
    TwoWay = 2,
    Both,
    Default,
    LegacyId,
    OneTime,
    OneWayToSource,
    PropertyValue,
    Read,
    ReadOnly,
    TwoWays,
    Write
}
