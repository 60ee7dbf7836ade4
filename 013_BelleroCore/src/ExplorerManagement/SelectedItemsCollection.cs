using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Bellero.Core.ExplorerManagement
{
    /// <summary>
    /// Kept in sync with the items' IsSelected flags.
    /// </summary>
    public class SelectedItemsCollection : ObservableCollection<ExplorerItemBase>
    {
        protected override void ClearItems()
        {
            var itemsToBeCleared = new List<ExplorerItemBase>(this);
            itemsToBeCleared.ForEach(item => item.IsSelected = false);

            // Removes the items one at a time so that each Remove carries its item, because the Reset that
            // base.ClearItems raises does not list what was removed.
            for (int i = Count - 1; i >= 0; i--)
            {
                base.RemoveItem(i);
            }

            base.ClearItems();
        }

        protected override void InsertItem(int index, ExplorerItemBase item)
        {
            if (item == null)
            {
                return;
            }

            // Adding an unselected item only sets IsSelected and returns; presumably the
            // IsSelected handler adds it again, and that second call is the one that inserts.
            if (!item.IsSelected)
            {
                item.IsSelected = true;
                return;
            }

            base.InsertItem(index, item);
        }
    }
}
