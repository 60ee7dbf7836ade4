/*
 * Patches IListProperty targets. Add and remove read the path as an index with an optional count,
 * while replace and get pass the path string straight to the property's own SetValue and GetValue.
 * For adds the value is not an item but an optional PropertyCopyOption, passed along with the
 * number of items to create.
 */
using System;
using Bellero.Shared;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common
{
    internal class ListPropertyPatcher : ListPatcherBase
    {
        public override void Add(object target, string path, object value)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull(nameof(target));
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull(nameof(path));
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(path));
            }

            var collection = ValidateTarget(target);

            // For example, path '1-3' on a property holding five items inserts three at index 1,
            // while '-' or '5' appends.
            var index = GetIndexAndCount(collection.Count, path, true, out var count);
            // Checked before anything is inserted, so a value of the wrong type leaves the
            // collection untouched.
            var copyOption = ValidationCopyOption(value);

            if (index == collection.Count)
            {
                collection.Add(count, copyOption);
            }
            else
            {
                collection.Insert(index, count, copyOption);
            }
        }

        public override void Remove(object target, string path)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull(nameof(target));
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull(nameof(path));
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(path));
            }

            var collection = ValidateTarget(target);

            var index = GetIndexAndCount(collection.Count, path, false, out var count);
            // '-' removes only the last item; on an empty collection the index helper throws
            // instead.
            collection.RemoveRange(index, count);
        }

        public override void Replace(object target, string path, object value)
        {
            // Unlike the other operations, there are no separate null or empty checks here; a null
            // target fails in ValidateTarget as an invalid argument.
            ValidateTarget(target).SetValue(path, value);
        }

        public override object Get(object target, string path)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull(nameof(target));
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull(nameof(path));
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(path));
            }

            return ValidateTarget(target).GetValue(path);
        }

        private static PropertyCopyOption ValidationCopyOption(object value)
        {
            if (value == null)
            {
                // A null value selects the default PropertyCopyOption.
                return default;
            }
            if (value is PropertyCopyOption option)
            {
                return option;
            }
            throw Exceptions.ArgumentInvalid(nameof(value), "The value must be a PropertyCopyOption."); 
        }

        /// <summary>
        /// Any object that does not implement IListProperty, including null, is rejected as an
        /// invalid argument.
        /// </summary>
        private static IListProperty ValidateTarget(object target)
        {
            IListProperty property = target as IListProperty;
            if (!(target is IListProperty))
            {
                throw Exceptions.ArgumentInvalid(nameof(target), "The Target must be an IListProperty.");
            }

            return property;
        }
    }
}
