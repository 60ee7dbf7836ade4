/*
 * Forms the explorer's screens node. LoadData fills its children with one ScreenExplorerItem per
 * screen, ordered by Order, or leaves it empty when no project store is open; AfterLoad then
 * expands the node. Selected items become screen objects fetched one at a time from the design
 * service. A screen item navigates to the screen editor's view key with its id, and navigation
 * back maps that id to the matching loaded children. ScreenExplorerItem keeps only the id and the
 * name it was created with.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Events;
using Bellero.Core.ExplorerManagement;
using Bellero.Core.UndoRedo;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The screens of the open project (IScreenDesignService.GetAllScreenInfo), in their order. Copy, paste and delete
    /// are not offered here.
    /// </summary>
    public sealed class ScreensExplorerItemViewModel : ExplorerItemViewModelBase
    {
        /// <summary>
        /// Children returns this collection itself, so the clearing and adding in LoadData reach
        /// any bound tree as collection changes.
        /// </summary>
        private readonly ObservableCollection<ExplorerItemBase> _children = new ObservableCollection<ExplorerItemBase>();

        public ScreensExplorerItemViewModel(IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
        {
        }

        public override string DisplayName => "Screens";

        public override string IconName => "Screens";

        public override IList<ExplorerItemBase> Children => _children;

        public override StoreInfo StoreInfo => ProjectStore.Current;

        /// <summary>
        /// Resolved anew on every access rather than cached.
        /// </summary>
        private IScreenDesignService ScreenDesignService => UiServiceProvider.Resolve<IDomainServiceProvider>().GetService<IScreenDesignService>();

        public override Task LoadData()
        {
            // Clearing first means a reload never duplicates screens, and a missing store leaves
            // the node empty.
            _children.Clear();
            if (StoreInfo == null)
            {
                return Task.CompletedTask;
            }

            foreach (var screen in ScreenDesignService.GetAllScreenInfo().OrderBy(s => s.Order))
            {
                _children.Add(new ScreenExplorerItem(this, screen.UniqueId, screen.Name));
            }

            return Task.CompletedTask;
        }

        public override Task AfterLoad()
        {
            IsExpanded = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Left empty: selecting an item starts nothing in this class.
        /// </summary>
        public override void OnSelectedItemChanged(ExplorerItemBase explorerItem)
        {
        }

        protected override NavigateToViewEventArgs CreateNavigationEventArgsOverride(ExplorerItemBase explorerItem)
        {
            // Returns null for any item that is not a screen item, so only screens lead to the
            // editor.
            return explorerItem is ScreenExplorerItem screen ? new NavigateToViewEventArgs(ShellScreenController.ScreenEditorKey.ViewKey, screen.ScreenId) : null;
        }

        protected override Task<IList<ExplorerItemBase>> GetMatchingExplorerItemsOverride(NavigateToViewEventArgs arg)
        {
            // Only loaded children are searched, so a screen created since the last LoadData
            // yields an empty list until the node is reloaded.
            IList<ExplorerItemBase> items = _children.OfType<ScreenExplorerItem>().Where(s => s.ScreenId == arg.ScreenUniqueId).Cast<ExplorerItemBase>().ToList();
            return Task.FromResult(items);
        }

        protected override async Task<IList<PropertyObject>> ConvertToPropertyObjects(IList<ExplorerItemBase> selectedItems)
        {
            var screens = new List<PropertyObject>();
            foreach (var screen in selectedItems.OfType<ScreenExplorerItem>())
            {
                // Screens are fetched one after another, keeping the selection's order. Because of
                // ConfigureAwait(false), the code after the first await may run off the UI thread.
                screens.Add(await ScreenDesignService.GetScreenAsync(screen.ScreenId).ConfigureAwait(false));
            }

            return screens;
        }

        protected override Task<bool> DoesObjectsExistOverrideAsync(ObjectType objectType, IList<Guid> ids)
        {
            // True only when every id is a loaded screen; an empty id list gives true, and the
            // object type is not consulted.
            return Task.FromResult(ids.All(id => _children.OfType<ScreenExplorerItem>().Any(s => s.ScreenId == id)));
        }

        public override bool CanDelete() => false;

        public override Task Delete(UndoableAction undoableAction, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public override bool CanCopy() => false;

        /// <summary>
        /// Copying is not offered, so this completes at once with no backup data.
        /// </summary>
        public override Task<BackupData> Copy(UndoableAction undoableAction, CancellationToken cancellationToken = default) => Task.FromResult<BackupData>(null);

        public override bool CanPaste(ClipboardInfo clipboardInfo) => false;

        public override bool BeforePaste(ClipboardInfo clipboardInfo) => false;

        public override Task Paste(ClipboardInfo clipboardInfo, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    /// <summary>
    /// A screen in the explorer.
    /// </summary>
    public sealed class ScreenExplorerItem : ExplorerItemBase
    {
        private readonly string _name;

        public ScreenExplorerItem(ScreensExplorerItemViewModel root, Guid screenId, string name) : base(root, root)
        {
            ScreenId = screenId;
            _name = name;
        }

        /// <summary>
        /// The id that navigation carries to the editor and that the matching back compares
        /// against.
        /// </summary>
        public Guid ScreenId { get; }

        public override string DisplayName => _name;

        public override string IconName => "Screen";
    }
}
