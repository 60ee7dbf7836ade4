using System.Collections.Generic;

namespace Bellero.TextScriptAgent.Common
{
    internal static class ListExtensions
    {
        /// <summary>
        /// Inserts the items in their order at the given position: at 0 they come before the items already there.
        /// </summary>
        public static void AddRange<T>(this IList<T> target, IEnumerable<T> source, int position)
        {
            foreach (var item in source)
            {
                target.Insert(position++, item);
            }
        }
    }
}
