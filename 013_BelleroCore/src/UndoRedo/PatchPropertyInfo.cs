/*
 * Records one property change as its path plus the value before and after, reading the old value
 * from the model when the record is created. GetPropertyValue checks the Name path first, then the
 * model's own property system, and finally a ClrPropertyAccessor built for the model's runtime
 * type.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.UndoRedo
{
    public class PatchPropertyInfo
    {
        public PatchPropertyInfo(PropertyInfo propertyInfo, object oldValue, object newValue)
        {
            PropertyInfo = propertyInfo;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public PropertyInfoBase PropertyInfo { get; }

        public object OldValue { get; }

        public object NewValue { get; set; }

        public static PatchPropertyInfo Create(PropertyObject model, string path, object newValue)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The old value is captured now, before any change is applied, so an undo can restore
            // it later.
            var oldValue = GetPropertyValue(model, path);
            if (path == "Name")
            {
                oldValue = model.Name;
            }

            return new PatchPropertyInfo(new PropertyInfo(path, oldValue, (string)null), oldValue, newValue);
        }

        public static object GetPropertyValue(PropertyObject model, string propertyFullName)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (propertyFullName == "Name")
            {
                return model.Name;
            }

            // A property found in the model's property system wins over a CLR property with the
            // same name.
            var property = model.GetProperty(propertyFullName);
            if (property != null)
            {
                return property.GetValue();
            }

            var propertyAccessor = Shared.ClrPropertyAccessor.CreateAccessor(model.GetType());

            return propertyAccessor.GetValue(model, propertyFullName);
        }
    }
}
