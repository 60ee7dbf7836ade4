/*
 * A list collection view for virtualized lists that ignores sorting and returns false for
 * out-of-range moves of the current item instead of passing them to the base.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Data;

namespace Bellero.Core.DataVirtualization;

public class VirtualizedCollectionView : ListCollectionView
{
    /// <summary>
    /// Created on first access. Its insert, remove and clear do nothing, so sort descriptions added
    /// through the view are silently dropped and items keep source order.
    /// </summary>
    private EmptySortDescriptionCollection _sortDescriptions;

    public VirtualizedCollectionView(IList list)
        : base(list)
    {
    }

    public override SortDescriptionCollection SortDescriptions
    {
        get
           { return _sortDescriptions ?? (_sortDescriptions = new EmptySortDescriptionCollection()); }
    }

    public override bool MoveCurrentToPosition(int position)
    {
        // With 10 items, positions -1 through 10 reach the base (10 is after-last), while 11
        // returns false instead of reaching the base.
        if (position < -1 || position > InternalCount)
        {
            return false;
        }
        return base.MoveCurrentToPosition(position);
    }

    private sealed class EmptySortDescriptionCollection : SortDescriptionCollection
    {
        protected override void ClearItems()
        {
        }

        protected override void InsertItem(int index, SortDescription item)
        {
        }

        protected override void RemoveItem(int index)
        {
        }
    }
}
