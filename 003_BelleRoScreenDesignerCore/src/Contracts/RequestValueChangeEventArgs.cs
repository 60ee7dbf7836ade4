/*
 * Event data that asks for an element's named property to be set to a new value; the element and
 * property name must be non-null, while the new value may be null.
 */
using System;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class RequestValueChangeEventArgs : EventArgs
    {
        public IElement Element { get; }
        public string PropertyName { get; }
        public object NewValue { get; }
        
        public RequestValueChangeEventArgs(IElement element, string propertyName, object newValue)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            NewValue = newValue;
        }
    }
}
