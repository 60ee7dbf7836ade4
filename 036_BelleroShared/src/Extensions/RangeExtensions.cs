using System.Linq;
using Domain.Core.Common;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Questions the grids ask about their selected ranges.
    /// </summary>
    public static class RangeExtensions
    {
        /// <summary>
        /// The index of the one selected row, or -1 when no row or more than one is selected.
        /// </summary>
        public static int GetSingleSelectionIndexOrDefault(this RangeCollection ranges)
        {
            return ranges != null && ranges.SelectedItemsCount() == 1 ? ranges.First().StartIndex : -1;
        }

        /// <summary>
        /// The number of rows in all ranges.
        /// </summary>
        public static int SelectedItemsCount(this RangeCollection ranges)
        {
            return ranges?.Sum(range => range.Count) ?? 0;
        }
    }
}
