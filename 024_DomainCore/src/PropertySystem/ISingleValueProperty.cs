/*
 * A single-value property that anyone can read, but whose value is set only through the
 * assembly-internal SetValue.
 */
namespace Domain.Core.PropertySystem
{
    public interface ISingleValueProperty : IProperty
    {
        bool IsEnabled { get; set; }

        object Value { get; }

        internal void SetValue(object value);
    }
}
