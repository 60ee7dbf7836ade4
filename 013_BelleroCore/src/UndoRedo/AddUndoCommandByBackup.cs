/*
 * Undo command for an add operation. Undo snapshots the current state into a backup folder and
 * then deletes the model, while redo adds it again. Both steps are virtual, so subclasses can
 * change the sequence, and the action type defaults to Add.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public abstract class AddUndoCommandByBackup<TModel> : AddDeleteUndoCommandBaseByBackup<TModel> where TModel : class
    {
        protected AddUndoCommandByBackup(IServiceBase serviceBase, BackupData backupData, UndoableAction actionType = UndoableAction.Add)
            : base(serviceBase, backupData, actionType)
        {
        }

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default)
        {
            return ConcreteUndoAsync(cancellationToken);
        }

        protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default)
        {
            return ConcreteRedoAsync(cancellationToken);
        }

        protected virtual async Task<bool> ConcreteUndoAsync(CancellationToken cancellationToken)
        {
            // The backup is taken before Delete, so the model's state is captured while it still
            // exists. ConfigureAwait(true) resumes on the captured context before Delete runs.
            await CreateBackup().ConfigureAwait(true);

            return await Delete(cancellationToken).ConfigureAwait(true);
        }

        protected virtual Task<bool> ConcreteRedoAsync(CancellationToken cancellationToken)
        {
            // Redo does not refresh the backup. It relies on the subclass's Add alone.
            return Add(cancellationToken);
        }
    }
}
