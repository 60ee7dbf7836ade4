/*
 * Base for undo commands that remove property objects of one model type by the ids held in the
 * backup data. Redo, after the inherited CreateBackup step, records the id count for the
 * description and deletes those objects. Undo rebuilds the objects with
 * DeserializePropertyObjectsAsync and adds them back with default add options. Both directions end
 * by updating the selection.
 */
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Localization;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.UndoRedo
{
    public abstract class DeletePropertyObjectUndoCommandByBackup<TModel> : DeleteUndoCommandByBackup<TModel> where TModel : PropertyObject
    {
        private readonly PropertyObjectBackupData _backupData;
        private int _count;

        /// <summary>
        /// Holds the value also passed to the base constructor; the description reads
        /// UndoActionType instead.
        /// </summary>
        protected UndoableAction ActionType;

        protected DeletePropertyObjectUndoCommandByBackup(IServiceBase serviceBase, 
            PropertyObjectBackupData backupData, UndoableAction actionType = UndoableAction.Remove) : base(serviceBase, backupData, actionType)
        {
            ActionType = actionType;
            _backupData = backupData;
        }

        protected PropertyObjectBackupData PropertyObjectBackupData => _backupData;

        public override string CommandDescription => GetDescription();

        protected virtual string ItemDescription => string.Empty;

        protected override async Task<bool> Add(CancellationToken cancellationToken)
        {
            var models = new List<TModel>();
            // All models are collected first, so the whole set reaches the service in one
            // AddRangeAsync call.
            await foreach (var modelToInsert in DeserializePropertyObjectsAsync<TModel>(cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(true))
            {
                models.Add(modelToInsert);
            }
            var changeInfoCollection = await AddAsync(models, cancellationToken).ConfigureAwait(true);
            await PerformObjectSelectionAsync(ChangeType.Add, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            return true;
        }

        protected virtual async Task<ChangeInfoCollection> AddAsync(IList<TModel> models, CancellationToken cancellationToken = default)
        {
            var changes = await ServiceBase.AddRangeAsync(models, AddOperationOptions.CreateDefault(), cancellationToken: cancellationToken).ConfigureAwait(true);
            // Selection for the added objects is updated here inside AddAsync, as well as by its
            // caller Add.
            await PerformObjectSelectionAsync(ChangeType.Add, changes, cancellationToken).ConfigureAwait(true);
            return changes;
        }

        protected override async Task<bool> Delete(CancellationToken cancellationToken)
        {
            // The count comes from the backup ids before deleting. For example, 4 ids give the
            // label, 4 and the plural module description.
            SetCountForDescription();
            var changeInfoCollection = await DeleteAsync(_backupData.Ids, cancellationToken).ConfigureAwait(true);
            await PerformObjectSelectionAsync(ChangeType.Delete, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            return true;
        }
        
        protected virtual Task<ChangeInfoCollection> DeleteAsync(ICollection<Guid> ids, CancellationToken cancellationToken = default)
        {
            return ServiceBase.DeleteByIdsAsync<TModel>(ids, cancellationToken: cancellationToken);
        }

        private string GetDescription()
        {
            string actionString;
            if (UndoActionType == UndoableAction.Cut)
            {
                actionString = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "BTN_CUT_LABEL");
            }
            else
            {
                actionString = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "BTN_REMOVE_LABEL");

            }
            // With one item the text ends with ItemDescription, which is empty unless overridden.
            // Before any redo, _count is 0 and the plural form is used.
            return _count == 1 ? actionString + " " + ModuleDescriptionSingular + " " + ItemDescription : $"{actionString} {_count} {ModuleDescriptionPlural}";
        }

        protected virtual void SetCountForDescription()
        {
            // Ids must be non-null; a null list throws here before any delete is attempted.
            _count = _backupData.Ids.Count;
        }
    }
}
