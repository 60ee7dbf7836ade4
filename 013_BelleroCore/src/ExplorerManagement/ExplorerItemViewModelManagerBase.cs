using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Bellero.Core.Events;
using Bellero.Core.TabManagement;
using Bellero.Core.ViewManagement;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;

namespace Bellero.Core.ExplorerManagement
{
	/// <summary>
	///     Base class for View Model that manages the list of explorer items to be shown on console or dashboards.
	/// </summary>
	public abstract class ExplorerItemViewModelManagerBase : EditableToolViewModelBase
	{
		private string _searchText;
		protected ExplorerItemViewModelBase SelectedExplorerItemViewModel;
		private bool _doesSearchHaveResult;
		private ExplorerItemBase _jumpToItem;

		protected ExplorerItemViewModelManagerBase(IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
		{
			ExplorerItemViewModels = new ExplorerItemsViewModelCollection(this);

			PinChangedCommand = new DelegateCommand(PinChanged, _ => true);
			ClearPinsCommand = new DelegateCommand(ClearPins, CanClearPins);
			ExpandAllCommand = new DelegateCommand(ExpandAll, _ => true);
			ClearSearchCommand = new DelegateCommand(ClearSearch, _ => true);
			CollapseAllCommand = new DelegateCommand(CollapseAll, _ => true);
			SelectedItems = new SelectedItemsCollection();
			_searchText = string.Empty;

			_doesSearchHaveResult = true;
		}

		/// <summary>
		///     Returns the <see cref="ViewCompositionKey" /> for Explorer Console pane.
		/// </summary>
		public virtual ViewCompositionKey ExplorerViewCompositionKey { get; } = null;

		/// <summary>
		///     Command to invoke when Pin status changes
		/// </summary>
		public DelegateCommand PinChangedCommand { get; }

		/// <summary>
		///     Command to clear all pinned items in Dashboard pane.
		/// </summary>
		public DelegateCommand ClearPinsCommand { get; }

		/// <summary>
		/// Command to expand all explorer item in the tree.
		/// </summary>
		public DelegateCommand ExpandAllCommand { get; }

		/// <summary>
		/// Command to collapse all explorer item in the tree.
		/// </summary>
		public DelegateCommand CollapseAllCommand { get; }

		/// <summary>
		/// Command to clear the explorer search text.
		/// </summary>
		public DelegateCommand ClearSearchCommand { get; }

		/// <summary>
		///     Data Source for the explorer items to be shown on explorer host.
		/// </summary>
		public ExplorerItemsViewModelCollection ExplorerItemViewModels { get; }

		/// <summary>
		///     Collection of Explorer Item Base that has been multi-selected.
		/// </summary>
		public SelectedItemsCollection SelectedItems { get; }

		/// <summary>
		///     Model/Item to scroll to
		/// </summary>
		public ExplorerItemBase JumpToItem
		{
			get => _jumpToItem;
			set
			{
				_jumpToItem = value;
				OnPropertyChanged(nameof(JumpToItem));
			}
		}

		/// <summary>
		///     Stores the serach text specified in Explorer search box on Explorer Pane
		/// </summary>
		public string SearchText
		{
			get => _searchText;
			set
			{
				// The backing field is updated before the search runs, so bindings see the new
				// text even while the filter is still queued.
				SetProperty(ref _searchText, value);

				if (string.IsNullOrEmpty(value))
				{
					// Clearing goes through ClearSearch, which resets the field to empty again and
					// queues the filter reset on the dispatcher.
					ClearSearch(true);
				}
				else
				{
					Search(value);
				}
			}
		}


		/// <summary>
		/// Indicted whether the filter applied on explorer has match results.
		/// </summary>
		public bool DoesSearchHaveResults
		{
			get => _doesSearchHaveResult;
			set => SetProperty(ref _doesSearchHaveResult, value);
		}

		public bool IsInPinnedMode
		{
			get
			{
				// Pinned mode is on whenever at least one top-level item is pinned; it is false
				// for an empty or null collection.
				return ExplorerItemViewModels?.Any(explorerItemViewModel =>
													   explorerItemViewModel.IsPinned) ?? false;
			}
		}
		/// <summary>
		///     Action to invoke on Single mouse click of any Explorer Item. Will open item on <see cref="ConsoleView" />
		/// </summary>
		/// <param name="explorerItemBase">Item that was single-clicked.</param>
		public virtual void OnSingleClick(ExplorerItemBase explorerItemBase)
		{
			OnClick(explorerItemBase, true);
			IsActive = true;
		}

		/// <summary>
		///     Action to invoke on Double click of any Explorer Item. Will open item on <see cref="DashboardView" />
		/// </summary>
		/// <param name="explorerItemBase">Item that was double-clicked.</param>
		public virtual void OnDoubleClick(ExplorerItemBase explorerItemBase)
		{
			OnClick(explorerItemBase, false);
			IsActive = true;
		}

        protected async void LoadProperties(string propertyFullName = null, ViewNavigationTrigger? viewNavigationTrigger = null)
        {
            if (SelectedExplorerItemViewModel == null)
            {
                AppContextProvider.SelectionContext.Clear();
                return;
            }

            SelectedObjectArgs selectedObjectArgs;
            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, because the
                // selection context is updated afterwards.
                selectedObjectArgs = await SelectedExplorerItemViewModel.PrepareSelectedObjectArgs(SelectedItems).ConfigureAwait(true);
            }
            catch (ObjectNotFoundException)
            {
                AppContextProvider.SelectionContext.Clear();
                return;
            }

            if (!string.IsNullOrEmpty(propertyFullName))
            {
                selectedObjectArgs.PropertyFullNameToNavigate = propertyFullName;
            }

            if (viewNavigationTrigger != null)
            {
                selectedObjectArgs.TriggerToShowProperties = viewNavigationTrigger.Value;
            }

            AppContextProvider.SelectionContext.Select(selectedObjectArgs);
        }

		private void OnClick(ExplorerItemBase explorerItemBase, bool isSingleClick)
		{
			RaiseNavigateToViewEvent(explorerItemBase, isSingleClick);
			OnSelectedObjectChanged(explorerItemBase);
		}

		/// <summary>
		/// Both Root and Parent must be set, so a top-level category itself can never join a
		/// multi-selection.
		/// </summary>
		private bool CanMultiSelect(ExplorerItemBase explorerItem)
		{
			if (explorerItem?.Root == null)
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(explorerItem), nameof(explorerItem.Root));
			}

			if (explorerItem.Parent == null)
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(explorerItem), nameof(explorerItem.Parent));
			}

			if (SelectedExplorerItemViewModel == null)
			{
				return explorerItem.IsSelectable;
			}

			// Multi-selection stays within one category: the item must share the root of the
			// current selection, and that root must accept it.
			bool result = explorerItem.IsSelectable &&
						  explorerItem.Root == SelectedExplorerItemViewModel &&
						  SelectedExplorerItemViewModel.CanMultiSelect(explorerItem);
			return result;
		}

		/// <summary>
		///     Returns if Managed Explorer Collection can select the given explorerItem or to multi-select based on
		///     <paramref name="isMultiSelectMode" />
		/// </summary>
		/// <param name="explorerItem">Item to find if its selectable</param>
		/// <param name="isMultiSelectMode">Item to find if its can multi select based on current selected collection.</param>
		/// <returns></returns>
		public virtual bool CanSelect(ExplorerItemBase explorerItem, bool isMultiSelectMode)
		{
			if (explorerItem == null)
			{
				throw Exceptions.ArgumentNull(nameof(explorerItem));
			}

			bool isSelectable = isMultiSelectMode ? CanMultiSelect(explorerItem) : explorerItem.IsSelectable;
			if (!isSelectable)
			{
				return false;
			}

			// Selecting always moves the current root to the item's root; SelectedItems is
			// re-announced only when the root actually changes.
			var isNotInSelectedRootCategory = explorerItem.Root != SelectedExplorerItemViewModel;
			SelectedExplorerItemViewModel = explorerItem.Root;
			if (!isNotInSelectedRootCategory)
			{
				return true;
			}

			OnPropertyChanged(nameof(SelectedItems));
			return true;
		}

		protected void Search(string searchText)
		{
			// Filtering is queued at Background priority, so typing stays responsive;
			// DoesSearchHaveResults updates only after the filter has run.
			Application.Current.Dispatcher.BeginInvoke(
					   new Action(() => { DoesSearchHaveResults = Filter(searchText); }),
					   DispatcherPriority.Background);
		}

		private bool Filter(string searchText)
		{
			ICollectionView collectionView = CollectionViewSource.GetDefaultView(ExplorerItemViewModels);
			// Setting Filter makes the view re-evaluate every top-level item at once. Matching
			// items are expanded as a side effect of that pass.
			collectionView.Filter = currentItem =>
			{
				if (!(currentItem is ExplorerItemViewModelBase explorerItemViewModel))
				{
					return false;
				}

				// While any item is pinned, only pinned items can match a search.
				if (IsInPinnedMode && !explorerItemViewModel.IsPinned)
				{
					return false;
				}

				bool hasSearchTerm = explorerItemViewModel.Search(searchText);
				if (hasSearchTerm)
				{
					explorerItemViewModel.IsExpanded = true;
				}

				return hasSearchTerm;
			};

			// The result reflects the items left visible after filtering: an empty view means no
			// match.
			return !collectionView.IsEmpty;
		}

		/// <summary>
		/// The parameter arrives as an object from the command binding and must be a bool; passing
		/// anything else throws.
		/// </summary>
		protected void ClearSearch(object clearSearch)
		{
			if (!(bool)clearSearch)
			{
				return;
			}

			_searchText = string.Empty;
			OnPropertyChanged(nameof(SearchText));
			Application.Current.Dispatcher.BeginInvoke(
													   new Action(ClearFilter),
													   DispatcherPriority.Background);
		}

		private void ClearFilter()
		{
			// The filter is replaced rather than removed, so each item's own search state is
			// cleared as the view re-evaluates it.
			CollectionViewSource.GetDefaultView(ExplorerItemViewModels).Filter = currentItem =>
			{
				if (currentItem is ExplorerItemViewModelBase explorerItemViewModel)
				{
					explorerItemViewModel.ClearSearch();
					return true;
				}

				return false;
			};

			DoesSearchHaveResults = true;
		}

		protected virtual void OnSelectedObjectChanged(ExplorerItemBase explorerItemBase)
		{
			SelectedExplorerItemViewModel?.OnSelectedItemChanged(explorerItemBase);
		}

		/// <summary>
		/// Depth-first and pre-order: each item is yielded before its descendants. It recurses once
		/// per level of nesting.
		/// </summary>
		private static IEnumerable<ExplorerItemBase> Flatten(IEnumerable<ExplorerItemBase> explorerItems)
		{
			foreach (ExplorerItemBase explorerItem in explorerItems)
			{
				yield return explorerItem;

				foreach (ExplorerItemBase childExplorerItem in Flatten(explorerItem.Children))
				{
					yield return childExplorerItem;
				}
			}
		}

		private void RaiseNavigateToViewEvent(ExplorerItemBase explorerItemBase, bool showDocumentInPreviewMode)
		{
			// Nothing is published when the item, its root, or the root's navigation args are
			// null.
			var eventArgsToPublish = explorerItemBase?.Root?.CreateNavigationEventArgs(explorerItemBase);
			if (eventArgsToPublish == null)
			{
				return;
			}

			eventArgsToPublish.ShowInPreviewMode = showDocumentInPreviewMode;
			EventManager?.Publish(eventArgsToPublish);
		}

		private bool CanClearPins(object obj)
		{
			return IsInPinnedMode;
		}

		private void ClearPins(object obj)
		{
			ExplorerItemViewModels?.Where(explorerItemViewModel => explorerItemViewModel.IsPinned)
				   .ForEach(explorerItemViewModel => { explorerItemViewModel.IsPinned = false; });

			OnPropertyChanged(nameof(IsInPinnedMode));
			ClearPinsCommand.InvalidateCanExecute();
		}

		private void PinChanged(object context)
		{
			ClearPinsCommand.InvalidateCanExecute();
			OnPropertyChanged(nameof(IsInPinnedMode));
		}

		private void ExpandAll(object context)
		{
			// Expanding or collapsing runs on a thread-pool task. It sets IsExpanded on every
			// top-level item and then on all their descendants.
			var expandAll = new Task(() =>
			{
				ExpandOrCollapse(true);
			});
			expandAll.Start();
		}
		private void CollapseAll(object context)
		{
			var collapseAll = new Task(() =>
			{
				ExpandOrCollapse(false);
			});
			collapseAll.Start();
		}
		private void ExpandOrCollapse(bool isExpanded)
		{
			ExplorerItemViewModels.ForEach(item => { item.IsExpanded = isExpanded; });
			ExplorerItemViewModels.ForEach(item => { Flatten(item.Children).ForEach(flatItem => flatItem.IsExpanded = isExpanded); });
		}

		public override void OnApplicationLanguageChanged()
		{
			base.OnApplicationLanguageChanged();
			ExplorerItemViewModels?.ForEach(explorerItemViewModel => explorerItemViewModel.OnApplicationLanguageChanged());

			// A search that is already active is re-run, because display names may have changed
			// with the language.
			if (!string.IsNullOrEmpty(SearchText))
			{
				Search(SearchText);
			}
		}

		private static void ExpandParents(ExplorerItemBase item)
		{
			while (true)
			{
				if (item?.Parent == null)
				{
					return;
				}

				item.Parent.IsExpanded = true;
				// The walk stops at the first parent that is not an ExplorerItemBase or that has
				// no parent.
				item = item.Parent as ExplorerItemBase;
			}
		}

		public void HighlightExplorerItems(IList<ExplorerItemBase> explorerItems, bool selectionRequired = false, string propertyToSelect = null)
		{
			if (explorerItems == null || !explorerItems.Any())
			{
				return;
			}

			// Only the last item in the list gets selected. Its root becomes the current category
			// and is expanded.
			var itemToSelect = explorerItems.Last();
			SelectedExplorerItemViewModel = itemToSelect.Root;
			SelectedExplorerItemViewModel.IsExpanded = true;

			// Select it
			SelectedItems.Clear();
			// Setting IsSelected may itself add the item to SelectedItems; it is added here only
			// if that did not happen.
			itemToSelect.IsSelected = true;
			if (!SelectedItems.Any())
			{
				SelectedItems.Add(itemToSelect);
			}

			if (selectionRequired)
			{
                // LoadProperties is async void; its work may finish after this method returns.
                LoadProperties(propertyToSelect);
				IsActive = true;
				IsSelected = true;
			}

			ExpandParents(itemToSelect);
			OnSelectedObjectChanged(itemToSelect);
		}

		public void NavigateToExplorerItemOnObjectModified(ExplorerItemBase itemToSelect, bool showInPreviewMode = true)
		{
			RaiseNavigateToViewEvent(itemToSelect, showInPreviewMode);
		}

		internal void OnMultipleItemSelected()
		{
			SelectedExplorerItemViewModel?.OnMultipleItemSelected();
			AppContextProvider.CurrentContext.ReevaluateGlobalCommands();
		}
	}
}
