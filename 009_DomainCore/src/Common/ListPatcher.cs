/*
 * Applies add, remove, replace and get operations to a growable IList, where the path is an index
 * string resolved by the base class helpers. Each operation first checks the arguments and that
 * the target is a list that is neither fixed-size nor read-only.
 */
using Bellero.Shared;
using System;
using System.Collections;
using Bellero.Shared.Extensions;

namespace Domain.Core.Common
{
    internal class ListPatcher : ListPatcherBase
    {
        public override void Add(object target, string path, object value)
        {
            var list = ValidateInput(target, path);
            // With isAdd true, '-' or an index equal to Count appends, and indexes above Count are
            // rejected.
            var index = GetIndex(list.Count, path, true);

            if (index == list.Count)
            {
                list.Add(value);
            }
            else
            {
                list.Insert(index, value);
            }
        }

        public override void Remove(object target, string path)
        {
            var list = ValidateInput(target, path);

            // A path such as '2-3' removes three items starting at index 2. RemoveAt is repeated
            // at the same index because later items shift down after each removal.
            var index = GetIndexAndCount(list.Count, path, false, out var count);
            while (count-- > 0)
            {
                list.RemoveAt(index);
            }
        }

        public override void Replace(object target, string path, object value)
        {
            var list = ValidateInput(target, path);

            var index = GetIndex(list.Count, path, false);
            list[index] = value;
        }

        public override object Get(object target, string path)
        {
            var list = ValidateInput(target, path);

            var index = GetIndex(list.Count, path, false);
            return list[index];
        }

        private IList ValidateInput(object target, string path)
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

            return TargetToList(target);
        }

        private IList TargetToList(object target)
        {

            var type = target.GetType();  
            var list = target as IList;
            // Arrays report a fixed size and so are rejected here, as are read-only lists.
            if (list == null || 
                list.IsFixedSize ||
                list.IsReadOnly)
            {
                throw Exceptions.ArgumentInvalid(nameof(target), PatchErrorMessages.TargetMustBeList(type.Name));
            }

            return list;
        }
    }
}
