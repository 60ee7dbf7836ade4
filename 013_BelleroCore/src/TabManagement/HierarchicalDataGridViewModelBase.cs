/*
 * Adds tree behaviour to a paged, state-saving data grid view model. The page source is treated as
 * a hierarchical provider. When a selection change reaches the focused view, parent ids are queued
 * for expansion before the base selection runs. That happens for added objects, and for changes
 * that touch an expansion-relevant property. Collapsing every row can restore a row selection
 * afterwards.
 */
using Bellero.Core.DataVirtualization;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Linq;

namespace Bellero.Core.TabManagement
{
    public abstract class HierarchicalDataGridViewModelBase<TModel, TService> : DataGridViewModelBaseWithStateSave<TModel, TService>
        where TModel : class, IUniqueModel
        where TService : class, IPagedDataProviderService
    {
        protected HierarchicalDataGridViewModelBase(Bellero.UI.Shared.Common.IUIServiceProvider uiServiceProvider) 
            : base(uiServiceProvider)
        {
        }

        public new HierarchicalItemsSourceProvider<TModel, TService> PageSource
        {
            // The as cast yields null when the base page source is another provider type.
            get => base.PageSource as HierarchicalItemsSourceProvider<TModel, TService>;
            set => base.PageSource = value;
        }

        protected virtual Guid[] InvisibleParentIds => Array.Empty<Guid>();

        /// <summary>
        /// Collapse all the items. Database selection preserved.
        /// </summary>
        protected void MarkAllItemsCollapsed(Guid? selectedId)
        {
            // The callback runs after the collapse and selects the saved row again; with a null id
            // nothing is reselected.
            PageSource.MarkAllItemsCollapsed(() =>
            {
                if (selectedId != null)
                {
                    SelectRowByUniqueId(selectedId.Value);
                }
            });
        }

        /// <summary>
        /// Subclasses list the property names whose change should expand the changed objects'
        /// parents; the list is empty by default, so only additions trigger expansion.
        /// </summary>
        protected virtual string[] PropertyNamesAffectExpandRow => Array.Empty<string>();

        protected override System.Threading.Tasks.Task SelectObjectsOverrideAsync(
            ObjectSelectionArg selectionArg, 
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Unfocused views and null arguments skip both the expansion and the base selection.
            if (!IsFocusedView || selectionArg == null)
                return System.Threading.Tasks.Task.CompletedTask;

            if (selectionArg.ChangeType == ChangeType.Add ||
                selectionArg.PropertyNames.Any(x => PropertyNamesAffectExpandRow.Contains(x)))
            {
                // Each parent id is queued on the page source before the base method selects the
                // changed objects.
                selectionArg.ParentIds.ForEach(PageSource.AddItemToExpand);
            }

            return base.SelectObjectsOverrideAsync(selectionArg, cancellationToken);
        }
    }
}
