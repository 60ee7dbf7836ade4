/*
 * Abstract base for backup-based undo commands that add or delete a model. Subclasses supply Add
 * and Delete, which are asynchronous, report success as a bool, and are called by derived commands
 * from their undo and redo steps.
 */
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public abstract class AddDeleteUndoCommandBaseByBackup<TModel> : UndoCommandByBackup where TModel : class
    {
        protected abstract Task<bool> Add(CancellationToken cancellationToken);

        protected abstract Task<bool> Delete(CancellationToken cancellationToken);

        protected AddDeleteUndoCommandBaseByBackup(IServiceBase serviceBase, BackupData backupData, UndoableAction actionType) : base(serviceBase, backupData, actionType)
        {
        }
    }
}
