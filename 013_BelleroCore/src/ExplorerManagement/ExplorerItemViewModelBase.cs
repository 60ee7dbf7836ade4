/*
 * Root view model of one explorer tree. It holds the top-level nodes and provides the cut, copy,
 * paste, delete, patch and property-inspector hooks. Several public methods check their arguments
 * and then hand off to a protected Override method. Where the base supplies a default, it is null,
 * an empty array, false or a no-op. Search filters the tree through WPF default collection views:
 * it sets a filter on each level and recurses from inside that filter, and ClearSearch swaps in
 * filters that accept everything. Multi-select checks the owning manager's SelectedItems, so all
 * picked nodes share one parent and one root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Events;
using Bellero.Core.PropertyInspector;
using Bellero.Core.TabManagement;
using Bellero.Core.UndoRedo;
using Bellero.Shared.Extensions;
using Bellero.Core.Annotations;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.ExplorerManagement
{
    public abstract class ExplorerItemViewModelBase : ExplorerNode, IEditable, ICutCopyPaste, IDelete, IStoreAssociated
    {
        private bool _isPinned;

        protected ExplorerItemViewModelBase(IUIServiceProvider uiServiceProvider)
        {
            
            // A null provider leaves UiServiceProvider null, so subclasses that read it must allow
            // for that.
            if(uiServiceProvider != null)
                UiServiceProvider = uiServiceProvider;
            
            IsSelectable = false;
        }

        protected IUIServiceProvider UiServiceProvider { get; }

        public abstract IList<ExplorerItemBase> Children { get; }
        public abstract StoreInfo StoreInfo { get; }
        
        /// <summary>
        /// ExplorerItemsViewModelCollection sets this when the root is inserted into a manager's
        /// collection or replaces an item there. HasSameParentAndRootAsCurrentSelectedItems reads
        /// the manager's SelectedItems through it.
        /// </summary>
        public ExplorerItemViewModelManagerBase Parent { get; internal set; }

        public bool IsPinned
        {
            get => _isPinned;
            set => SetProperty(ref _isPinned, value);
        }
        /// <summary>
        /// A cut needs both halves: the item must be copyable and it must be deletable.
        /// </summary>
        public virtual bool CanCut()
        {
            return CanCopy() && CanDelete();
        }

        public abstract bool CanDelete();

        public abstract Task Delete(UndoableAction undoableAction, CancellationToken cancellationToken = default(CancellationToken));

        public Task<UndoCommand> CreatePatchCommandAsync([NotNull] ApplyPatchParamsBase patchParams)
        {
            if (patchParams == null)
            {
                throw new ArgumentNullException("patchParams");
            }

            // Null and empty parameter sets are rejected here, so overrides can assume at least
            // one object to patch.
            if (patchParams.Objects.Count == 0)
            {
                throw new ArgumentException("Objects cannot be empty.", "patchParams");
            }

            return CreatePatchCommandOverrideAsync(patchParams);
        }

        /// <summary>
        /// The result is a completed task holding null, so callers get no command unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual Task<UndoCommand> CreatePatchCommandOverrideAsync(ApplyPatchParamsBase patchParams)
        {
            return Task.FromResult<UndoCommand>(null);
        }

        public abstract bool CanCopy();

        public abstract Task<BackupData> Copy(UndoableAction undoableAction, CancellationToken cancellationToken = default(CancellationToken));

        public abstract bool CanPaste(ClipboardInfo clipboardInfo);

        public abstract bool BeforePaste(ClipboardInfo clipboardInfo);

        public abstract Task Paste(ClipboardInfo clipboardInfo, CancellationToken cancellationToken = default(CancellationToken));

        public Task<IList<PropertyObject>> GetPropertyObjectsAsync([NotNull] IList<ObjectInfo> objectInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }

            return GetPropertyObjectsOverrideAsync(objectInfo, cancellationToken);
        }

        /// <summary>
        /// The default is an empty array rather than null, so callers can enumerate the result
        /// without a null check.
        /// </summary>
        protected virtual Task<IList<PropertyObject>> GetPropertyObjectsOverrideAsync(IList<ObjectInfo> objectInfo, CancellationToken cancellationToken)
        {
            return Task.FromResult<IList<PropertyObject>>(Array.Empty<PropertyObject>());
        }

        public virtual IPropertyEditorProvider GetPropertyEditorProvider()
        {
            return null;
        }

        public void OnUserActivatedNotification()
        {
        }

        public Task<bool> DoesObjectsExistAsync(ObjectType objectType, IList<Guid> ids)
        {
            return DoesObjectsExistOverrideAsync(objectType, ids);
        }

        protected abstract Task<bool> DoesObjectsExistOverrideAsync(ObjectType objectType, IList<Guid> ids);

        public Task SelectObjectsAsync(ObjectSelectionArg selectionArg, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.CompletedTask;
        }

        public bool IsSelectionInProgress { get; protected set; }

        /// <summary>
        /// By default the rule is that every node in a multi-selection shares the parent and root
        /// of the nodes already selected.
        /// </summary>
        public virtual bool CanMultiSelect(ExplorerItemBase explorerItem)
        {
            return HasSameParentAndRootAsCurrentSelectedItems(explorerItem);
        }

        public NavigateToViewEventArgs CreateNavigationEventArgs(ExplorerItemBase explorerItem)
        {
            return CreateNavigationEventArgsOverride(explorerItem);
        }

        protected abstract NavigateToViewEventArgs CreateNavigationEventArgsOverride(ExplorerItemBase explorerItem);

        public Task<IList<ExplorerItemBase>> GetMatchingExplorerItems([NotNull] NavigateToViewEventArgs arg)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            return GetMatchingExplorerItemsOverride(arg);
        }

        protected abstract Task<IList<ExplorerItemBase>> GetMatchingExplorerItemsOverride(NavigateToViewEventArgs arg);

        public virtual void OnApplicationLanguageChanged()
        {
            OnPropertyChanged(nameof(DisplayName));

            Children?.ForEach(child =>
            {
                child.OnApplicationLanguageChanged();
            });
        }

        /// <summary>
        /// Drag and drop are off by default: CanDrag and CanDrop refuse, and Drop ignores the call.
        /// Subclasses opt in by overriding all three.
        /// </summary>
        public virtual bool CanDrag(ExplorerItemBase source)
        {
            return false;
        }

        public virtual bool CanDrop(ExplorerItemBase source, ExplorerItemBase target, int dropIndex = -1)
        {
            return false;
        }

        public virtual void Drop(ExplorerItemBase source, ExplorerItemBase target, int dropIndex = -1)
        {
            //do nothing
        }

        public abstract Task LoadData();
        public abstract Task AfterLoad();
        public abstract void OnSelectedItemChanged(ExplorerItemBase explorerItem);
        
        /// <returns>A collection of class <see cref="SelectedObjectArgs"/> objects, Returns null on failed selection</returns>
        public virtual async Task<SelectedObjectArgs> PrepareSelectedObjectArgs(IList<ExplorerItemBase> selectedItems)
        {
            // With the base ConvertToPropertyObjects, SelectedObjects is null.
            // ConfigureAwait(false) lets the assignment run off the calling context.
            var selectedObjectArgs = new SelectedObjectArgs
            {
                SelectedObjects = await ConvertToPropertyObjects(selectedItems)
                    .ConfigureAwait(false)
            };

            return selectedObjectArgs;
        }

        public bool Search(string searchText)
        {
            // Returns true when at least one top-level node is still visible after filtering.
            return SearchRecursive(Children, searchText);
        }

        public void ClearSearch()
        {
            ClearFilterRecursive(Children);
        }

        public virtual void OnMultipleItemSelected()
        {
            //do nothing
        }

        private bool SearchRecursive(IList<ExplorerItemBase> children, string searchText)
        {
            // GetDefaultView gives back the same view for the same collection each time, so this
            // filter is the one the bound tree shows, and ClearFilterRecursive later replaces it
            // on that same view.
            var collectionViewSource = CollectionViewSource.GetDefaultView(children);
            // The predicate runs for each item when the view refreshes, and assigning Filter
            // triggers that refresh. The recursive call below therefore filters a node's children
            // while the node itself is being evaluated.
            collectionViewSource.Filter = currentItem =>
            {
                if (!(currentItem is ExplorerItemBase explorerItem))
                {
                    return false;
                }
                // The match is a case-insensitive substring test on DisplayName.
                var isMatched = explorerItem.DisplayName.ContainsIgnoreCase(searchText);

                // A leaf stays visible only through its own match.
                if (explorerItem.Children == null || explorerItem.Children.Count == 0)
                {
                    return isMatched;
                }

                var hasMatchedChildren = SearchRecursive(explorerItem.Children, searchText);

                if (hasMatchedChildren)
                {
                    // Only branches that lead to a hit are expanded. This method never collapses a
                    // node, so branches opened by earlier searches stay open.
                    explorerItem.IsExpanded = true;
                }

                // Example: searching "mot" where "Motors" has the children "Pump" and "Fan". The
                // children all fail, so hasMatchedChildren is false. Their filter is then reset to
                // show all of them, and "Motors" is kept together with its full contents.
                if (isMatched && !hasMatchedChildren)
                {
                    ClearFilterRecursive(explorerItem.Children);
                    return true;
                }

                // A node that matches and also has matching descendants keeps only those
                // descendants visible. A node that doesn't match survives only through a matching
                // descendant.
                return hasMatchedChildren;
            };

            // IsEmpty reflects the filtered view, not the underlying list.
            return !collectionViewSource.IsEmpty;
        }

        private void ClearFilterRecursive(IList<ExplorerItemBase> children)
        {
            var collectionViewSource = CollectionViewSource.GetDefaultView(children);
            // The accept-all filter resets the nested levels from inside the predicate, so each
            // level's default view is reset while its parent is evaluated. Items that aren't
            // ExplorerItemBase stay hidden, as they do under Search.
            collectionViewSource.Filter = currentItem =>
            {
                if (!(currentItem is ExplorerItemBase explorerItem))
                {
                    return false;
                }

                if (explorerItem.Children != null && explorerItem.Children.Count > 0)
                {
                    ClearFilterRecursive(explorerItem.Children);
                }
                return true;
            };
        }

        protected virtual Task<IList<PropertyObject>> ConvertToPropertyObjects(IList<ExplorerItemBase> selectedItems)
        {
            // The base returns null, which PrepareSelectedObjectArgs passes on as SelectedObjects.
            return Task.FromResult<IList<PropertyObject>>(null);
        }

        private bool HasSameParentAndRootAsCurrentSelectedItems(ExplorerItemBase explorerItemBase)
        {
            // A root not yet placed in a manager's collection has a null Parent. In that case, as
            // when nothing is selected, any item is accepted.
            var selectedItemInCurrentScope = Parent?.SelectedItems?.FirstOrDefault();
            if (selectedItemInCurrentScope == null)
            {
                return true; // treat the first item selected as valid. In this way the user can use ctrl + click to multi-select.
            }

            // Example: with a node under folder A already selected, a sibling under A in the same
            // root is accepted, while a node under folder B is refused.
            return explorerItemBase.Parent == selectedItemInCurrentScope.Parent &&
                   explorerItemBase.Root == selectedItemInCurrentScope.Root;
        }

        /// <summary>
        /// Builds the list depth-first, adding each TType item before its descendants. Descendants
        /// are searched even when their ancestor is of another type, so folder &gt; a &gt; b, with
        /// only a and b of type TType, yields [a, b].
        /// </summary>
        protected static IList<TType> FlattenChildrenOfType<TType>(ICollection<ExplorerItemBase> collection) where TType : ExplorerItemBase
        {
            var flatItems = new List<TType>();
            collection.ForEach(x =>
            {
                var item = x as TType;
                if (item != null)
                {
                    flatItems.Add(item);
                }
                flatItems.AddRange(FlattenChildrenOfType<TType>(x.Children));
            });
            return flatItems;
        }
    }
}
