/*
 * Holds one named property: PropertyInfoBase carries the required full name and a type name, and
 * PropertyInfo adds the value, which only this assembly can change after construction.
 */
using System;

namespace Domain.Core.Common
{
    public class PropertyInfoBase
    {
        /// <summary>
        /// Leaves PropertyFullName null, so internal callers must set it before the object is used
        /// as a collection key.
        /// </summary>
        internal PropertyInfoBase() { }

        public PropertyInfoBase(string propertyFullName, string type)
        {
            PropertyFullName = propertyFullName ?? throw new ArgumentNullException("propertyFullName");
            Type = type;
        }

        public string PropertyFullName { get; internal set; }

        public string Type { get; internal set; }
    }

    public class PropertyInfo : PropertyInfoBase
    {
        internal PropertyInfo() : base() { }

        public PropertyInfo(string propertyFullName, object value, string type) : base(propertyFullName, type)
        {
            Value = value;
        }

        /// <summary>
        /// Stores the enum's name as the type string.
        /// </summary>
        public PropertyInfo(string propertyFullName, object value, PrimitiveType type) : this(propertyFullName, value, type.ToString()) =>
            Value = value;

        public object Value { get; internal set; }

        internal void SetValueInternal(object value)
            => Value = value;
    }
}
