/*
 * Orders column entries by header text through StringComparerWithSuffixNumbers. A null entry or a
 * null Header is compared as an empty string, so null never reaches the inner comparer.
 */
using System.Collections.Generic;
using Bellero.Shared.Extensions;

namespace Bellero.Core.Controls
{
    public class ColumnHeaderStringComparerWithSuffixNumbers : Comparer<ColumnInfo>
    {
        private readonly StringComparerWithSuffixNumbers _comparer = new StringComparerWithSuffixNumbers();
        
        public override int Compare(ColumnInfo x, ColumnInfo y)
        {
            var xHeaderText = x?.Header ?? string.Empty;
            var yHeaderText = y?.Header ?? string.Empty;

            return _comparer.Compare(xHeaderText, yHeaderText);
        }
    }
}
