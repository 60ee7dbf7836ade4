/*
 * Base for undo commands that keep their undo state in a BackupProvider built from the BackupData
 * given at construction. It exposes the provider's folder path and data, and forwards CreateBackup
 * and deserialization to the provider. CleanUp deletes the backup folder and then calls the
 * subclass's InternalCleanUp.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public abstract class UndoCommandByBackup : UndoCommand
    {
        protected abstract void InternalCleanUp();

        protected UndoCommandByBackup(IServiceBase serviceBase, BackupData backupData, UndoableAction actionType)
            : base(serviceBase, actionType)
        {
            BackupProvider = new BackupProvider(backupData);
        }

        protected BackupProvider BackupProvider { get; }

        /// <summary>
        /// Null until CreateBackup first runs, and null again after CleanUp.
        /// </summary>
        public string BackupFolderPath => BackupProvider.BackupFolderPath;

        protected BackupData BackupData => BackupProvider.BackupData;

        /// <summary>
        /// Cleans up the backup temp folder.
        /// </summary>
        public override void CleanUp()
        {
            // The provider is cleaned first, so by the time InternalCleanUp runs, both BackupData
            // and BackupFolderPath are already null.
            BackupProvider.CleanUp();
            InternalCleanUp();
        }

        protected Task<string> CreateBackup()
        {
            return BackupProvider.CreateBackup();
        }

        protected IAsyncEnumerable<TModel> DeserializePropertyObjectsAsync<TModel>(CancellationToken cancellationToken = default) where TModel : Domain.Core.PropertySystem.PropertyObject
        {
            return BackupProvider.DeserializePropertyObjectsAsync<TModel>(cancellationToken);
        }
    }
}
