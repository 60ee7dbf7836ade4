/*
 * Maps undo onto the Add override and redo onto CreateBackup followed by the Delete override, so
 * derived types only supply how objects are added and deleted.
 */
using Bellero.Core.CutCopyPaste;
using Bellero.Core.Localization;
using Domain.Core.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// Performs delete of any object by taking backup
    /// </summary>
    public abstract class DeleteUndoCommandByBackup<TModel> : AddDeleteUndoCommandBaseByBackup<TModel> where TModel : class
    {
        protected DeleteUndoCommandByBackup(IServiceBase serviceBase, BackupData backupData, UndoableAction actionType = UndoableAction.Remove)
            : base(serviceBase, backupData, actionType)
        {
        }

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteUndoAsync(cancellationToken);

        protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteRedoAsync(cancellationToken);

        protected virtual Task<bool> ConcreteUndoAsync(CancellationToken cancellationToken) => Add(cancellationToken);

        protected virtual async Task<bool> ConcreteRedoAsync(CancellationToken cancellationToken)
        {
            // The backup is written on every redo, before Delete runs, while the objects still
            // exist.
            await CreateBackup().ConfigureAwait(true);
            return await Delete(cancellationToken).ConfigureAwait(true);
        }
    }
}
