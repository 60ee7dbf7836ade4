/*
 * Owns one backup of a BackupData object in a temp folder of its own. CreateBackup makes a fresh
 * GUID-named folder under the application's temp data root and writes the data there through
 * BackupDataCreator. DeserializePropertyObjectsAsync reads the serialized objects back from that
 * folder, so it needs a prior CreateBackup to set the path. CleanUp deletes the folder and drops
 * both the data and the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Bellero.Core.UndoRedo
{
    public class BackupProvider
    {
        public BackupProvider(BackupData backupData)
        {
            BackupData = backupData;
        }

        public BackupData BackupData { get; private set; }

        public string BackupFolderPath { get; private set; }

        public void CleanUp()
        {
            // The guard makes CleanUp do nothing on disk when no backup was taken or the folder is
            // already gone. The recursive delete removes every file in the folder.
            if (!string.IsNullOrEmpty(BackupFolderPath) && Directory.Exists(BackupFolderPath))
            {
                Directory.Delete(BackupFolderPath, true);
            }

            BackupData = null;
            BackupFolderPath = null;
        }

        public async Task<string> CreateBackup(BackupOptionsSlim options = null)
        {
            // Each call points BackupFolderPath at a brand-new folder. CleanUp later removes only
            // the folder the path currently names.
            BackupFolderPath = ComposeBackupFolderPath();
            var uiServiceProvider = UIServiceProvider.Instance;

            // The folder is new, so clearing it is unnecessary. String-serialized data goes to the
            // fixed UndoRedoDataTempFileName that DeserializePropertyObjectsAsync later reads.
            // ExcludeChildren is false when no options are passed.
            await BackupDataCreator.PrepareBackup(
                BackupData,
                BackupFolderPath,
                new BackupOptions()
                {
                    ClearRootFolderBeforeTakingBackup = false,
                    OverwriteIfConflict = true,
                    PreferredFileNameForStringSerializedData = UndoRedoConstants.UndoRedoDataTempFileName,
                    PropertyObjectSerializer = uiServiceProvider.Resolve<IPropertyObjectSerializer>(),
                    ExcludeChildren = options?.ExcludeChildren ?? false
                }).ConfigureAwait(true);

            return BackupFolderPath;
        }

        private static string ComposeBackupFolderPath()
        {
            // The path is the temp root, then the undo/redo folder, then a new GUID, so concurrent
            // backups never share a folder.
            var backupFolderPath = Path.Combine(UIServiceProvider.Instance.Resolve<IDomainServiceProvider>().GetService<IAppEnvService>().ApplicationTempDataRootPath, UndoRedoConstants.UndoRedoDataTempFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(backupFolderPath);

            return backupFolderPath;
        }

        public IAsyncEnumerable<TModel> DeserializePropertyObjectsAsync<TModel>(CancellationToken cancellationToken = default) where TModel : PropertyObject
        {
            var backupFilePath = Path.Combine(BackupFolderPath, UndoRedoConstants.UndoRedoDataTempFileName);
            // The objects are read from the same fixed file name that CreateBackup asked
            // BackupDataCreator to use for serialized data.
            return SerializationHelper.DeserializeAllNonBlockingAsync<TModel>(UIServiceProvider.Instance.Resolve<IPropertyObjectSerializer>(), backupFilePath);
        }
    }
}
