/*
 * Base for the nodes of an explorer tree. Each node keeps the root view model it belongs to, a
 * Parent that raises change notification when it is reassigned, and an observable list of child
 * nodes. A language change refreshes the node's DisplayName binding and then walks down every
 * child, so the whole subtree updates in one call.
 */
using System.Collections.ObjectModel;
using Bellero.Shared;
using Bellero.Shared.Extensions;

namespace Bellero.Core.ExplorerManagement
{
    public abstract class ExplorerItemBase : ExplorerNode
    {
        private ExplorerNode _parent;

        protected ExplorerItemBase(ExplorerItemViewModelBase root, ExplorerNode parent)
        {
            Root = root;
            _parent = parent;
            Children = new ObservableCollection<ExplorerItemBase>();

        }

        public ExplorerItemViewModelBase Root { get; set; }

        public virtual DropMode DropMode => DropMode.AlwaysAtEnd;

        public virtual ExplorerNode Parent
        {
            get => _parent;
            set => SetProperty(ref _parent, value);
        }

        public virtual ObservableCollection<ExplorerItemBase> Children { get; }
        
        public virtual void OnApplicationLanguageChanged()
        {
            OnPropertyChanged(nameof(DisplayName));

            Children?.ForEach(child =>
            {
                child.OnApplicationLanguageChanged();
            });
        }

        public virtual bool CanDrag()
        {
            return true;
        }
    }
}
