/*
 * Null-tolerant helpers for reading editor items and their children. Leaf items read as having no
 * children, and a value that fails to convert gives the caller's default. The "NonBinding"
 * variants unwrap a BindingValue to its fallback before converting.
 */
using Domain.Core.Common;
using System.Collections.Generic;
using System;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    public static class PropertyEditorItemExtensions
    {
        public static ICollection<PropertyEditorItem> GetChildren(this PropertyEditorItem item)
        {
            if (item is PropertyEditorItemWithChildren itemWithChildren)
            {
                return itemWithChildren.Children;
            }
            // Leaf items return a shared empty array, so callers can enumerate without a type
            // check.
            return Array.Empty<PropertyEditorItem>();
        }

        public static T GetValueOrDefault<T>(this PropertyEditorItem item, T defaultValue = default)
        {
            if (item == null)
            {
                return defaultValue;
            }
            // A value that can't convert to T, such as text read as int, gives the default instead
            // of throwing.
            if (!item.ActualValue.TryConvert(out T value))
            {
                return defaultValue;
            }

            return value;
        }

        public static T GetChildValueOrDefault<T>(this PropertyEditorItemWithChildren item, string propertyName, T defaultValue = default)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // If GetItem yields null for a missing child, the null-tolerant GetValueOrDefault
            // returns the default.
            return item.Children.GetItem(propertyName).GetValueOrDefault(defaultValue);
        }

        public static T GetNonBindingValueOrDefault<T>(this PropertyEditorItem item, T defaultValue = default)
        {
            if (item == null)
            {
                return defaultValue;
            }

            // A bound value has no concrete value of its own here, so its FallbackValue is what
            // gets converted.
            var value = item.ActualValue is BindingValue bindingValue ? bindingValue.FallbackValue : item.ActualValue;
            if (!value.TryConvert(out T convertedValue))
            {
                return defaultValue;
            }

            return convertedValue;
        }
        public static T GetChildNonBindingValueOrDefault<T>(this PropertyEditorItemWithChildren item, string propertyName, T defaultValue = default)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // As with GetChildValueOrDefault, only the arguments are checked; a missing child
            // still falls through to the default.
            return item.Children.GetItem(propertyName).GetNonBindingValueOrDefault(defaultValue);
        }
    }
}
