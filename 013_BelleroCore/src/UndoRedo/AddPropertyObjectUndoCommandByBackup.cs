/*
 * Base for undo commands that add property objects of one model type through the service and
 * delete them again on undo. The first redo adds the models given to the constructor, stores the
 * new object ids in PropertyObjectBackupData and then drops the model list. Each later redo
 * rebuilds the models with DeserializePropertyObjectsAsync and adds those instead. Undo calls
 * CreateBackup and deletes by the stored ids. Both directions finish by updating the object
 * selection, and the count and name build the localized description.
 */
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Localization;
using Bellero.Core.ApplicationServices;
using Bellero.Core.TabManagement;
using Bellero.Shared.Extensions;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Bellero.Core.UndoRedo
{
    public abstract class AddPropertyObjectUndoCommandByBackup<TModel> : UndoCommandByBackup where TModel : PropertyObject
    {
        protected IList<TModel> Models { get; private set; }
        protected int Count { get; private set; }
        protected string ObjectName { get; private set; }
        /// <summary>
        /// Starts as AssignNewNameIfEmpty for the first add only; AddAsync and the insert subclass
        /// switch it to DoNothing after one use.
        /// </summary>
        protected AddOperationOption AddOperationOption = AddOperationOption.AssignNewNameIfEmpty;

        protected AddPropertyObjectUndoCommandByBackup(IServiceBase serviceBase, IList<TModel> models, PropertyObjectBackupData backupData, UndoableAction actionType = UndoableAction.Add) : base(serviceBase, backupData, actionType)
        {
            // A null list is rejected. Models becomes null only in RedoOverrideAsync, which is how
            // AddAsync tells the first redo from later ones.
            Models = models ?? throw new ArgumentNullException(nameof(models));
            PropertyObjectBackupData = backupData;
        }

        protected PropertyObjectBackupData PropertyObjectBackupData { get; }

        public override string CommandDescription => GetDescription();

        private string GetDescription()
        {
            var label = UndoActionType == UndoableAction.Paste ? "BTN_PASTE_LABEL" : "BTN_ADD_LABEL";
            var actionString = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", label);
            // Example: after adding three objects, Count is 3 and the text is the label, 3 and the
            // plural module description. Before any redo, Count is 0, so the plural form is used.
            return Count == 1 ? actionString + " " + ModuleDescriptionSingular + " " + ObjectName : $"{actionString} {Count} {ModuleDescriptionPlural}";
        }

        protected sealed override async Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default)
        {
            var result = await RedoCoreAsync(cancellationToken).ConfigureAwait(true);
            // Cleared whatever RedoCoreAsync returned, so every later redo, even after a first
            // attempt that returned false, takes the deserializing branch.
            Models = null;
            return result;
        }

        protected virtual Task<bool> RedoCoreAsync(CancellationToken cancellationToken = default) => AddAsync(cancellationToken);

        protected async Task<bool> AddAsync(CancellationToken cancellationToken = default)
        {
            var models = Models;
            if (models != null)
            {
                var changeInfoCollection = await AddAsync(models, cancellationToken).ConfigureAwait(true);

                // An empty change set ends the first redo with false before ids, count or
                // selection are touched.
                if (!changeInfoCollection.Any())
                    return false;
                UpdateBackupIdsFromChangeInfo(changeInfoCollection);
                SetDescriptionCountAndName(models);
                await PerformObjectSelectionAsync(ChangeType.Add, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            }
            else
            {
                // Later redos rebuild the models but do not refresh the backup ids, so undo keeps
                // deleting the ids recorded by the first redo.
                models = await DeserializePropertyObjectsAsync<TModel>(cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(true);
                var changeInfoCollection = await AddAsync(models, cancellationToken).ConfigureAwait(true);
                await PerformObjectSelectionAsync(ChangeType.Add, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            }
            SetDescriptionCountAndName(models);
            return true;
        }

        protected virtual Task<ChangeInfoCollection> AddAsync(IList<TModel> models, CancellationToken cancellationToken = default)
        {
            // The options object captures the current AddOperationOption before the reset below,
            // so this call still uses the initial value.
            var task = ServiceBase.AddRangeAsync(models, new AddOperationOptions(AddOperationOption) { ProgressReporter = new ProgressReporter(OnProgressChanged) }, cancellationToken: cancellationToken);
            // Reset the option value for subsequent calls in case undo is invoked 
            AddOperationOption = AddOperationOption.DoNothing;
            return task;
        }

        protected virtual void OnProgressChanged(ProgressEventArgs progressEventArgs)
        {
            if (progressEventArgs == null) 
                return;

            var progressService = UIServiceProvider.Instance.Resolve<IProgressService>();
            // Falls back to the raw message when the lookup returns null.
            var message = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Variable.Localization", progressEventArgs.Message) ?? progressEventArgs.Message;
            if (progressEventArgs.IsIndeterminate)
            {
                progressService.ToggleProgressState(progressEventArgs.IsIndeterminate);
                progressService.UpdateProgressMessage(message);
            }
            else
            {
                progressService.ToggleProgressState(false);
                // The cast drops any fraction, so 42.7 is reported as 42.
                progressService.UpdateProgress((int)progressEventArgs.Value, message);
            }
        }

        protected void SetDescriptionCountAndName(ICollection<TModel> models)
        {
            if (models == null)
                return;

            Count = models.Count;
            // ObjectName is set only for a single model; with more, the old name stays but the
            // plural description ignores it.
            if (Count == 1)
                ObjectName = GetObjectName(models.First());
        }

        protected virtual string GetObjectName(TModel model)
        {
            return model?.Name;
        }

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default)
        {
            return DeleteAsync(cancellationToken);
        }

        protected async Task<bool> DeleteAsync(CancellationToken cancellationToken = default)
        {
            // Throws when the backup data or its Ids is null, for example after a first redo whose
            // changes held no Add entries.
            if (PropertyObjectBackupData?.Ids == null)
                throw new InvalidOperationException("Backup data Id cannot be null");

            await CreateBackup().ConfigureAwait(true);
            var changeInfoCollection = await DeleteAsync(PropertyObjectBackupData.Ids, cancellationToken).ConfigureAwait(true);
            await PerformObjectSelectionAsync(ChangeType.Delete, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            return true;
        }

        protected virtual Task<ChangeInfoCollection> DeleteAsync(ICollection<Guid> ids, CancellationToken cancellationToken = default)
        {
            return ServiceBase.DeleteByIdsAsync<TModel>(ids, cancellationToken: cancellationToken);
        }

        protected virtual void UpdateBackupIdsFromChangeInfo(ChangeInfoCollection changes)
        {
            PropertyObjectBackupData.Ids = GetAddedIdsFromChangeCollection(changes);
        }

        protected virtual IList<Guid> GetAddedIdsFromChangeCollection(ChangeInfoCollection changes)
        {
            // Returns null for a null collection or when no Add changes exist; storing that null
            // makes the next undo throw.
            if (changes == null)
                return null;
            var addedChanges = changes.GetChanges(ChangeType.Add);
            return addedChanges?.Select(i => i.ObjectId).ToList();
        }
    }
}
