/*
 * Patches plain objects by member name. A dictionary target is read and written through its
 * indexer, with the path as key; any other target goes through a ClrPropertyAccessor created for
 * its runtime type. Add and Replace behave the same, and Remove resets the member to its default.
 */
using System.Collections;
using Bellero.Shared;

namespace Domain.Core.Common
{
    internal class ObjectPatcher : IPatcher
    {
        public void Add(object target, string path, object value)
        {
            Replace(target, path, value, false);
        }

        /// <summary>
        /// For a dictionary target, Remove stores null under the key rather than removing the
        /// entry, because the dictionary branch ignores setToDefault.
        /// </summary>
        public void Remove(object target, string path)
        {
            Replace(target, path, null, true);
        }

        public void Replace(object target, string path, object value)
        {
            Replace(target, path, value, false);
        }

        public object Get(object target, string path)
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


            if (target is IDictionary targetDictionary)
            {
                return targetDictionary[path];
            }

            // An accessor is requested for the runtime type on every call, and the path names the
            // property to read.
            var targetAccessor = ClrPropertyAccessor.CreateAccessor(target.GetType());
            return targetAccessor.GetValue(target, path);
        }

        private static void Replace(object target, string path, object value, bool setToDefault)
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


            if (target is IDictionary targetDictionary)
            {
                // Assigning through the indexer adds the key if it is absent, so Add and Replace
                // need no separate handling.
                targetDictionary[path] = value;
                return;
            }

            var targetAccessor = ClrPropertyAccessor.CreateAccessor(target.GetType());
            if (setToDefault)
            {
                targetAccessor.ResetToDefault(target, path);
            }
            else
            {
                targetAccessor.SetValue(target, path, value);
            }
        }
    }
}
