/*
 * An internal path for setting property values, not visible outside the assembly.
 */
namespace Domain.Core.PropertySystem;

internal interface IPropertyInternal
{
    void SetValueInternal(object value);
}
