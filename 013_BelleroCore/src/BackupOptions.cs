using Domain.Core.Serialization;

namespace Bellero.Core
{
  /// <summary>
  /// Options for PrepareBackup; a null options object makes PrepareBackup do nothing.
  /// </summary>
  public class BackupOptions : BackupOptionsSlim
  {
    /// <summary>
    /// If the backup data is a <see cref="PropertyObjectBackupData"/>, then the data can be serialized into a single file rather than
    /// writing multiple files, one per <see cref="Domain.Core.PropertySystem.PropertyObject"/>.
    /// The file name to use can be provided by this property.
    /// </summary>
    public string PreferredFileNameForStringSerializedData { get; set; } = "BackupData.dat";

    /// <summary>
    /// Required when backing up PropertyObjectBackupData, otherwise BackupPropertyObjects throws.
    /// </summary>
    public IPropertyObjectSerializer PropertyObjectSerializer { get; set; }

    /// <summary>
    /// Used only when copying directory contents; top-level files are always overwritten.
    /// </summary>
    public bool OverwriteIfConflict { get; set; } = true;

    /// <summary>
    /// If the backup is taken before requesting an operation, then we need to make sure that all previous files are removed or else, we would
    /// interfere with existing data.
    /// </summary>
    public bool ClearRootFolderBeforeTakingBackup { get; set; } = false;
  }
}
