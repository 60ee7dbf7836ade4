using Domain.Core.Common;
using System.Collections.Generic;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    /// Base type for everything that can be placed on the clipboard or backed up.
    /// </summary>
    public abstract class BackupData
    {
        /// <summary>
        /// The ObjectType determines how the BackupData should be deserialized.
        /// For example, if you create a custom BackupData class to enable taking backup
        /// images and binaries to the backup data folder, when the ObjectType is CustomBackup, then
        /// it indicatates to of who invokes BackupData that a CustomBackup should be used for deserialiation and
        /// as the model not the others.
        /// </summary>
        public abstract ObjectType ObjectType { get; set; }
        /// <summary>
        /// Holds misc. info
        /// </summary>
        public abstract Dictionary<string, string> Metadata { get; set; }
    }
}
