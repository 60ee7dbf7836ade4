using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    /// Puts copied objects on the clipboard and reads back where they were saved.
    /// </summary>
    public interface IClipboardService
    {
        Task Copy(BackupData dataToCopy, CancellationToken cancellationToken = default);

        Task Copy(IManifoldBackupData multipleBackupToCopy, CancellationToken cancellationToken = default);

        ClipboardInfo GetClipboardInfo();

        IList<ClipboardInfo> GetClipboardInfoManifoldBackup();
    }

    /// <summary>
    /// A backup made of a root backup and backups of other object types that go with it.
    /// </summary>
    public interface IManifoldBackupData
    {
        BackupData RootBackupData { get; }

        IList<BackupData> BackupDataColl { get; }

        ObjectType ObjectType { get; }

        Dictionary<string, string> Metadata { get; }
    }

    /// <summary>
    /// A backup of models that can add them back and delete them again.
    /// </summary>
    public interface IModelBackup
    {
        Task<ChangeInfoCollection> AddRangeAsync(BackupProvider backupProvider, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> DeleteAsync(BackupProvider backupProvider, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A property object backup that also saves resource files beside the serialized objects.
    /// </summary>
    public interface ISupportResourceBackup
    {
        void TakeResourceBackUp(string rootPath);
    }

    /// <summary>
    /// Cut, copy and paste of the selected objects.
    /// </summary>
    public interface ICutCopyPaste
    {
        bool CanCut();

        bool CanCopy();

        Task<BackupData> Copy(UndoableAction undoableAction, CancellationToken cancellationToken = default);

        bool CanPaste(ClipboardInfo clipboardInfo);

        bool BeforePaste(ClipboardInfo clipboardInfo);

        Task Paste(ClipboardInfo clipboardInfo, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Deletion of the selected objects.
    /// </summary>
    public interface IDelete
    {
        bool CanDelete();

        Task Delete(UndoableAction undoableAction, CancellationToken cancellationToken = default);
    }
}
