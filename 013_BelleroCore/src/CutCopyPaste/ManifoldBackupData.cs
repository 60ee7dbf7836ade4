using Bellero.Core.Annotations;
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    /// Bundles a root backup with further backups of other object types so they are copied together
    /// under one clipboard entry.
    /// </summary>
    public sealed class ManifoldBackupData : BackupData, IManifoldBackupData
    {
        /// <summary>
        /// Backup data that has the view models of the variable that represent the service that
        /// the view model belongs.
        /// </summary>
        public BackupData RootBackupData { get; }

        /// <summary>
        /// Collections of other backup data that are managed by other services and render their
        /// info in platform specific dependent forms e.g. wpf vs dx.
        /// </summary>
        public IList<BackupData> BackupDataColl { get; }

        /// <summary>
        /// The root is required; the other backups may be empty. They are copied into a new list,
        /// so later changes to the caller's sequence are not seen.
        /// </summary>
        public ManifoldBackupData([NotNull]BackupData rootBackupData, [NotNull]IEnumerable<BackupData> backupData)
        {
            if (backupData == null)
            {
                throw new ArgumentNullException(nameof(backupData));
            }

            RootBackupData = rootBackupData ?? throw new ArgumentNullException(nameof(rootBackupData));
            BackupDataColl = new List<BackupData>(backupData);

            //COPY properties from root
            ObjectType = rootBackupData.ObjectType;
            // Type and metadata come from the root, so the clipboard entry is tagged with the
            // root's type. The metadata dictionary is shared, not copied.
            Metadata = rootBackupData.Metadata;
        }

        public override ObjectType ObjectType { get; set; }

        /// <summary>
        /// It is assumed that the <see cref="Metadata"/> is isomophically nested.
        /// Therefore, one level is maintained in the TreeBackupData, meaning that
        /// TreeBackupData internally has a collection of backup data that doesn't have
        /// instances of itself. Because of this presumption, you need to make sure you 
        /// don't add a TreeBackupData as an element inside the <see cref="BackupDataColl"/>
        /// collection.
        /// </summary>
        public override Dictionary<string, string> Metadata { get; set; }
    }
}
