using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    /// Must be serializable so WPF can place it on the clipboard.
    /// </summary>
    [Serializable]
    public class ClipboardData
    {

        public string ApplicationName { get; set; }

        public string BuildVersion { get; set; }

        public ObjectType ObjectType { get; set; }

        public Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// Maps each extra object type to its file name, relative to the clipboard folder. Null for
        /// a single copy.
        /// </summary>
        public IDictionary<ObjectType, string> BackupFileNames { get; set; }
    }

    public abstract class NonPropertyObjectBackupData : BackupDataWithIds
    {
        public abstract IAsyncEnumerable<object> GetPropertyObjectsAsync(CancellationToken cancellationToken = default);
        //HACK additional parameter/argument instead of singleton
        public virtual Newtonsoft.Json.JsonConverterCollection Converters { get; } = new Newtonsoft.Json.JsonConverterCollection();
    }

    /// <summary>
    /// Backup data built from property objects looked up by id.
    /// </summary>
    public abstract class PropertyObjectBackupData : BackupData
    {
        /// <summary>
        /// Objects to be serialized. If any id referenced within Ids is not found as of Serialization time, then it will not
        /// be serialized. You have ignore behavior of missing objects.
        /// </summary>
        public IList<Guid> Ids { get; set; }

        /// <summary>
        /// This will handle Encryption and Decryption.
        /// </summary>
        public Domain.Core.Serialization.IPropertyValueTransformer PropertyTransformer { get; set; }

        public abstract IAsyncEnumerable<Domain.Core.PropertySystem.PropertyObject> GetPropertyObjectsAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Holds data already turned into a string.
    /// </summary>
    public class SerializedBackupData : BackupData
    {
        public SerializedBackupData()
        {
        }

        public override ObjectType ObjectType { get; set; }

        public override Dictionary<string, string> Metadata { get; set; }

        public string SerializedData { get; set; }
    }

    /// <summary>
    /// This BackupData will enable Backing Up objects in the form of bytes
    /// or other precise file format.
    /// </summary>
    public abstract class CustomBackupData : BackupData
    {
        /// <summary>
        /// This method will accept a backup folder path such as C:\MySolution\Backups\20191212\
        /// and will need to take backup within that folder path. The method should add to the folder path needed
        /// within the backup folder such as a folder of images or binaries for future copying.
        /// </summary>
        /// <param name="backUpFolderPath"></param>
        /// <returns></returns>
        public abstract Task TakeBackUpAsync(string backUpFolderPath, CancellationToken cancellationToken = default);

        public override ObjectType ObjectType { get; set; }

        public override Dictionary<string, string> Metadata { get; set; }
    }
}
