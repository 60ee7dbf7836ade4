/*
 * Variant of the add command that places the models at a given order position through the abstract
 * InsertAsync instead of a plain add. The first redo inserts the constructor's models with the
 * current AddOperationOption, stores the added ids for undo and resets the option to DoNothing.
 * Because the base clears Models after each redo, later redos rebuild the models with
 * DeserializePropertyObjectsAsync and insert them at the same starting order. Undo is inherited
 * and deletes by the stored ids.
 */
using Bellero.Core.CutCopyPaste;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.UndoRedo
{
    public abstract class InsertPropertyObjectUndoCommandByBackup<TModel> : AddPropertyObjectUndoCommandByBackup<TModel> where TModel : PropertyObject
    {
        /// <summary>
        /// The same starting order is passed on every redo, so each replay targets the position
        /// given to the constructor.
        /// </summary>
        private readonly long _startingOrderForInsert;

        protected abstract Task<ChangeInfoCollection> InsertAsync(IList<TModel> models, long startingOrderForInsert,
            AddOperationOption operationOption = AddOperationOption.DoNothing, CancellationToken cancellationToken = default);

        protected InsertPropertyObjectUndoCommandByBackup(IServiceBase serviceBase, IList<TModel> models,
            long startingOrderForInsert, PropertyObjectBackupData backupData, UndoableAction actionType = UndoableAction.Add) : base(serviceBase, models, backupData, actionType)
        {
            _startingOrderForInsert = startingOrderForInsert;
        }

        protected override async Task<bool> RedoCoreAsync(CancellationToken cancellationToken = default)
        {
            var models = Models;
            // Unlike the base AddAsync, an empty change set is not treated as failure here, and
            // redo still reports true.
            if (models != null)
            {
                var changeInfoCollection = await InsertAsync(models, _startingOrderForInsert, AddOperationOption, cancellationToken).ConfigureAwait(true);
                UpdateBackupIdsFromChangeInfo(changeInfoCollection);
                AddOperationOption = AddOperationOption.DoNothing;
                await PerformObjectSelectionAsync(ChangeType.Add, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            }
            else
            {
                models = await DeserializePropertyObjectsAsync<TModel>(cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(true);
                var changeInfoCollection = await InsertAsync(models, _startingOrderForInsert, AddOperationOption, cancellationToken).ConfigureAwait(true);

                await PerformObjectSelectionAsync(ChangeType.Add, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            }
            SetDescriptionCountAndName(models);
            return true;
        }
    }
}
