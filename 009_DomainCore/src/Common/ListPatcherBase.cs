/*
 * Shared index parsing for list patchers. A path is either '-', a non-negative integer, or, for
 * ranges, an index and a count joined by '-'.
 */
using Bellero.Shared;
using System;
using Bellero.Shared.Extensions;

namespace Domain.Core.Common
{
    internal abstract class ListPatcherBase : IPatcher
    {
        public abstract void Add(object target, string path, object value);

        public abstract void Remove(object target, string path);

        public abstract void Replace(object target, string path, object value);

        public abstract object Get(object target, string path);

        /// <summary>
        /// Only add operations check the upper bound; for other operations an index past the end is
        /// left to the target collection to reject.
        /// </summary>
        protected static int GetIndex(int currentCount, string path, bool isAdd)
        {
            // '-' names the slot after the last item, so it is valid only when adding.
            if (path == "-")
            {
                if (!isAdd)
                {
                    throw Exceptions.ArgumentInvalid(nameof(path), PatchErrorMessages.InvalidIndex(path));
                }
                return currentCount;
            }

            int? index = path.TryParseToInt32(out var outIndex) ? outIndex : -1;
            if (index < 0)
            {
                throw Exceptions.ArgumentInvalid(nameof(path), PatchErrorMessages.InvalidIndex(path));
            }

            if (isAdd && index > currentCount)
            {
                throw Exceptions.ArgumentOutOfRange(nameof(path), path, PatchErrorMessages.InvalidIndex(path));
            }

            return (int)index;
        }

        protected static int GetIndexAndCount(int currentCount, string path, bool isAddOrInsert, out int count)
        {
            if (path == "-")
            {
                if (!isAddOrInsert)
                {
                    // For removal, '-' means the last existing item, which an empty list does not
                    // have.
                    if (currentCount == 0)
                    {
                        throw Exceptions.ArgumentOutOfRange(nameof(path), path, PatchErrorMessages.InvalidIndex(path));
                    }
                    count = 1;
                    return currentCount - 1;
                }

                count = 1;
                return currentCount;
            }

            // For example, '4-2' gives start 4 and count 2. The start part goes through GetIndex,
            // so the same sign and bound checks apply.
            var splitPath = path.Split('-');
            var startIndex = ListPatcherBase.GetIndex(currentCount, splitPath[0], isAddOrInsert);

            if (splitPath.Length == 1)
            {
                count = 1;
                return startIndex;
            }

            if (!splitPath[1].TryParseToInt32(out int parsedCount))
            {
                throw Exceptions.ArgumentInvalid(nameof(path), PatchErrorMessages.InvalidCount(splitPath[0]));
            }

            // A count of zero or less is raised to one, so a range always covers at least one
            // item.
            count = Math.Max(1, parsedCount);
            return startIndex;
        }
    }
}
