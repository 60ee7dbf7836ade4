/*
 * Property-change event arguments that also carry the values before and after the change, so
 * handlers do not need to cache the old value.
 */
using System.ComponentModel;

namespace Domain.Core.PropertySystem
{
    public class PropertyValueChangedEventArgs : PropertyChangedEventArgs
    {
        public object OldValue { get; }
        public object NewValue { get; }

        public PropertyValueChangedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
