using System.Collections.Generic;
using Domain.Core.Common;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// Selection range helpers of the grids.
    /// </summary>
    public static class RangeCollectionExtensions
    {
        /// <summary>
        /// Adds every range of the source, merged as Add merges them.
        /// </summary>
        public static void CopyFrom(this RangeCollection target, IEnumerable<Range> source)
        {
            target.AddRange(source);
        }
    }
}
