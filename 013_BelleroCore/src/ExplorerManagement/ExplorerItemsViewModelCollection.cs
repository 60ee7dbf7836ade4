/*
 * Observable list of explorer root view models that gives each inserted or replacing root the
 * owning manager as its Parent. This lets a root reach the manager's selection state.
 */
using System.Collections.ObjectModel;

namespace Bellero.Core.ExplorerManagement
{
    /// <summary>
    /// Override Needed items of ObservableCollection for custom need
    /// </summary>
    public class ExplorerItemsViewModelCollection : ObservableCollection<ExplorerItemViewModelBase>
    {
        private readonly ExplorerItemViewModelManagerBase _parent;
        
        public ExplorerItemsViewModelCollection(ExplorerItemViewModelManagerBase parent)
        {
            _parent = parent;
        }

        protected override void InsertItem(int index, ExplorerItemViewModelBase item)
        {
            // InsertItem notifies listeners before setting Parent, while SetItem sets Parent
            // first. Replace handlers therefore already see the new Parent, but insert handlers
            // don't.
            base.InsertItem(index, item);
            if (item != null)
            {
                item.Parent = _parent;
            }
        }
        
        protected override void SetItem(int index, ExplorerItemViewModelBase item)
        {
            if (item != null)
            {
                item.Parent = _parent;
            }
            base.SetItem(index, item);
        }
    }
}
