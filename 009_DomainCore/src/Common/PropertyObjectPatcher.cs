/*
 * Reads and writes members of a PropertyObject by name, trying the CLR property accessor first and
 * falling back to the object's own property system. Add and Replace both take the same set path.
 * Remove deletes nothing: it resets the member to its default. Every entry point rejects a null
 * target or path, an empty path, and a target that is not a PropertyObject.
 */
using Bellero.Shared;
using Domain.Core.PropertySystem;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.Common
{
    internal class PropertyObjectPatcher : IPatcher
    {
        /// <summary>
        /// Add has no separate meaning here; the value is set exactly as Replace sets it.
        /// </summary>
        public void Add(object target, string path, object value)
        {
            AddOrReplace(target, path, value);
        }

        public void Remove(object target, string path)
        {
            if (target == null)
                throw ArgumentNull(nameof(target));

            if (path == null)
                throw ArgumentNull(nameof(path));
            
            if (path.Length == 0)
                throw ArgumentCannotBeEmpty(nameof(path));
            
            // Passing true selects the reset branch, so the null value is never used.
            Replace(ValidateTarget(target), path, null, true);
        }

        public void Replace(object target, string path, object value)
        {
            AddOrReplace(target, path, value);
        }

        public object Get(object target, string path)
        {
            if (target == null)
                throw ArgumentNull(nameof(target));

            if (path == null)
                throw ArgumentNull(nameof(path));
            
            if (path.Length == 0)
                throw ArgumentCannotBeEmpty(nameof(path));
            
            return GetValue(ValidateTarget(target), path);
        }

        private static object GetValue(PropertyObject target, string path)
        {
            // A CLR property the accessor can read takes precedence over a property-system entry
            // of the same name.
            var accessor = ClrPropertyAccessor.CreateAccessor(target.GetType());
            if (accessor.CanGetValue(target, path))
            {
                return accessor.GetValue(target, path);
            }

            return target.GetValue(path);
        }

        private void AddOrReplace(object target, string path, object value)
        {
            if (target == null)
                throw ArgumentNull(nameof(target));

            if (path == null)
                throw ArgumentNull(nameof(path));

            if (path.Length == 0)
                throw ArgumentCannotBeEmpty(nameof(path));
            
            Replace(ValidateTarget(target), path, value, false);
        }

        private static PropertyObject ValidateTarget(object target)
        {
            var propertyObject = target as PropertyObject;
            // The is test guards the earlier as cast, which would otherwise hand back null.
            if (!(target is PropertyObject))
                throw ArgumentInvalid(nameof(target), "The Target must be a PropertyObject.");
            
            return propertyObject;
        }

        private static void Replace(PropertyObject target, string path, object value, bool setToDefault)
        {
            if (setToDefault)
            {
                SetToDefault(target, path);
            }
            else
            {
                SetValue(target, path, value);
            }
        }

        private static void SetToDefault(PropertyObject target, string path)
        {
            // A property-system entry is reset in place. If the entry exists but is not
            // single-valued, the method returns without resetting anything. The CLR accessor is
            // used only when no entry is found.
            var valueAsProp = target.GetProperty(path);
            if (valueAsProp != null)
            {
                (valueAsProp as ISingleValueProperty)?.ResetValue();
                return;
            }

            ClrPropertyAccessor.CreateAccessor(target.GetType()).ResetToDefault(target, path);
        }
        
        private static void SetValue(PropertyObject target, string path, object value)
        {
            var accessor = ClrPropertyAccessor.CreateAccessor(target.GetType());
            if(accessor.CanSetValue(target, path))
            {
                accessor.SetValue(target, path, value);
                return;
            }

            var valueAsProp = target.GetProperty(path);

            // When there is neither a settable CLR property nor a single-valued property entry,
            // the value is dropped without an error.
            if (!(valueAsProp is ISingleValueProperty valueProp))
                return;

            valueProp.SetValue(value);
        }
    }
}
