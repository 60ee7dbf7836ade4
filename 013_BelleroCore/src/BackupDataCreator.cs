/*
 * Writes a backup of one BackupData item into a root folder. PrepareBackup can first wipe and
 * recreate the folder, then picks a path by the runtime type of the data. Paths are copied from
 * disk, and custom and resource data write themselves. Serialized-string, property-object and
 * plain-object data go to one file named by PreferredFileNameForStringSerializedData. These three
 * file writers share one static lock, so only one of them writes at a time across all callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Bellero.Shared.Extensions;
using Newtonsoft.Json;

namespace Bellero.Core
{
  public static class BackupDataCreator
  {
    private static readonly SemaphoreSlim SerializationLock = new SemaphoreSlim(1, 1);

    public static async Task PrepareBackup(BackupData dataToCopy, string rootPath, BackupOptions backupOptions )
    {
      // Null options make the whole call do nothing. ClearRootFolder runs only when the flag is
      // set, and if clearing fails nothing is written.
      if (backupOptions == null || (backupOptions.ClearRootFolderBeforeTakingBackup && !ClearRootFolder(rootPath)))
      {
        return;
      }

      // The first matching case wins, and data matching no case is ignored without error.
      switch (dataToCopy)
      {
        case PathBackupData pathBackupData:
          BackupFileSystem(rootPath, backupOptions, pathBackupData);
          break;
        case CustomBackupData customBackupData:
          await customBackupData.TakeBackUpAsync(rootPath).ConfigureAwait(true);
          break;
        case ResourceBackupData resourceBackupData:
          resourceBackupData.TakeBackUp(rootPath);
          break;
        case SerializedBackupData serializedBackupData:
          await BackupSerializedData(rootPath, backupOptions, serializedBackupData).ConfigureAwait(true);
          break;
        case PropertyObjectBackupData propertyObjectBackupData:
          await BackupPropertyObjects(rootPath, backupOptions, propertyObjectBackupData).ConfigureAwait(true);
          break;
        case NonPropertyObjectBackupData nonPropertyObjectBackupData:
          await BackupObjectData(rootPath, backupOptions, nonPropertyObjectBackupData).ConfigureAwait(true);
          break;
      }
    }

    /// <summary>
    /// Recursively deletes the folder and creates it again empty. Any exception turns into false,
    /// which makes PrepareBackup stop.
    /// </summary>
    private static bool ClearRootFolder(string clipboardDataRootFolder)
    {
      try
      {
        if (Directory.Exists(clipboardDataRootFolder))
          Directory.Delete(clipboardDataRootFolder, true);
        
        Directory.CreateDirectory(clipboardDataRootFolder);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    private static async Task BackupSerializedData(string rootPath, BackupOptions backupOptions, SerializedBackupData serializedBackupData)
    {
      try
      {
        await SerializationLock.WaitAsync().ConfigureAwait(true);
        // StreamWriter creates or overwrites the file. The other two serialization paths use the
        // same file name, so in one root folder the last write replaces earlier ones.
        using var sw = new StreamWriter(Path.Combine(rootPath, backupOptions.PreferredFileNameForStringSerializedData));
        await sw.WriteLineAsync(serializedBackupData.SerializedData).ConfigureAwait(true);
      }
      finally
      {
        SerializationLock.Release();
      }
    }

    /// <summary>
    /// A missing serializer is thrown before any work is queued. The rest runs on the thread pool
    /// while holding the shared lock.
    /// </summary>
    private static Task BackupPropertyObjects(string rootPath, BackupOptions backupOptions, PropertyObjectBackupData propertyObjectBackupData)
    {
      if (backupOptions.PropertyObjectSerializer == null)
      {
        throw new InvalidOperationException("While requesting to backup PropertyObjectBackupData,backupOptions.PropertyObjectSerializer cannot be null.");
      }
      return Task.Run(async () =>
      {
        try
        {
          await SerializationLock.WaitAsync().ConfigureAwait(true);
          var propertyObjectCollection        = propertyObjectBackupData.GetPropertyObjectsAsync();
          var filePath                        = Path.Combine(rootPath, backupOptions.PreferredFileNameForStringSerializedData);
          // Bindings are always included, while the ExcludeChildren choice comes from the options.
          var serializationOptions            = new PropertyObjectSerializationOptions{IncludeBinding = true, ExcludeChildren = backupOptions.ExcludeChildren};
          if (propertyObjectBackupData.PropertyTransformer != null)
          {
            // The transformer is registered only for the data's ObjectType, and only when one is
            // supplied.
            serializationOptions.RegisterPropertyTransformer(propertyObjectBackupData.ObjectType, propertyObjectBackupData.PropertyTransformer);
          }
          await backupOptions.PropertyObjectSerializer.SerializeAllAsync(filePath, propertyObjectCollection, serializationOptions).ConfigureAwait(true);
          // Resource files are written after the data file, while the lock is still held.
          if (propertyObjectBackupData is ISupportResourceBackup resourceBackupData)
          {
            resourceBackupData.TakeResourceBackUp(rootPath);
          }
        }
        finally
        {
          SerializationLock.Release();
        }
      });
    }

    private static async Task BackupObjectData(string rootPath, BackupOptions backupOptions, NonPropertyObjectBackupData nonPropertyObjectBackupData)
    {
      try
      {
        await SerializationLock.WaitAsync().ConfigureAwait(true);
        // With these settings, output is indented, reference loops are skipped instead of
        // throwing, and members whose value is null or default are left out of the file.
        var serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
        {
          Formatting           = Formatting.Indented,
          ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
          NullValueHandling    = NullValueHandling.Ignore,
          DefaultValueHandling = DefaultValueHandling.Ignore
        });
        // Adds the converters supplied by the backup data, so its own types serialize with them.
        nonPropertyObjectBackupData.Converters.ForEach(serializer.Converters.Add);
        using var sw = new StreamWriter(Path.Combine(rootPath, backupOptions.PreferredFileNameForStringSerializedData));
        // Items are written one after another inside a single JSON array. Two items give [ {...},
        // {...} ], and an empty sequence gives [].
        var writer = new JsonTextWriter(sw);
        await writer.WriteStartArrayAsync().ConfigureAwait(true);
        await foreach (var item in nonPropertyObjectBackupData.GetPropertyObjectsAsync().ConfigureAwait(true))
        {
          serializer.Serialize(writer, item);
        }
        await writer.WriteEndArrayAsync().ConfigureAwait(true);
      }
      finally
      {
        SerializationLock.Release();
      }
    }

    /// <summary>
    /// Missing files and directories are skipped before GetFileSystemInfo is called.
    /// </summary>
    private static void BackupFileSystem(string rootPath, BackupOptions backupOptions, PathBackupData pathBackupData)
    {
      // Each existing path is copied to the top of rootPath under its own name, so two sources
      // with the same name end with the later one in place.
      foreach (var path in pathBackupData.Paths)
      {
        if (!File.Exists(path) && !Directory.Exists(path)) continue;
        var fileSystemInfo = GetFileSystemInfo(path);

        switch (fileSystemInfo)
        {
          case FileInfo fInfo:
            // Covers a file that disappeared after the existence check above.
            if (!fInfo.Exists) continue;
            // Single files always overwrite, no matter what OverwriteIfConflict says.
            File.Copy(fInfo.FullName, Path.Combine(rootPath, fInfo.Name), true);
            break;
          case DirectoryInfo dInfo:
            CopyDirectory(dInfo, new DirectoryInfo(Path.Combine(rootPath, dInfo.Name)), backupOptions.OverwriteIfConflict);
            break;
        }
      }
    }

    /// <summary>
    /// The Directory attribute decides which info type is returned. GetAttributes throws for a
    /// missing path, which is why callers check existence first.
    /// </summary>
    private static FileSystemInfo GetFileSystemInfo(string path)
    {
      var attributes = File.GetAttributes(path);
      return attributes.HasFlag(FileAttributes.Directory) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
    }

    /// <summary>
    /// Recursive copy. For example, src/a.txt and src/sub/b.txt become dest/a.txt and
    /// dest/sub/b.txt. With overwrite false, an existing destination file makes CopyTo throw.
    /// </summary>
    private static void CopyDirectory(DirectoryInfo sourceDirectoryInfo, DirectoryInfo destinationDirectoryInfo, bool overwrite)
    {
      Directory.CreateDirectory(destinationDirectoryInfo.FullName);
      //Copy all the files
      foreach (var fileInfo in sourceDirectoryInfo.GetFiles())
      {
        fileInfo.CopyTo(Path.Combine(destinationDirectoryInfo.FullName, fileInfo.Name), overwrite);
      }

      foreach (var directoryInfo in sourceDirectoryInfo.GetDirectories())
      {
        // CreateSubdirectory returns the folder if it already exists, and the recursive
        // CreateDirectory call then does nothing.
        var newDirectoryInfo = destinationDirectoryInfo.CreateSubdirectory(directoryInfo.Name);
        CopyDirectory(directoryInfo, newDirectoryInfo, overwrite);
      }
    }
  }
}
