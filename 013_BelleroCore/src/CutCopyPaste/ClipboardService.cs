/*
 * Passes copy/paste data through the system clipboard in two parts: the backups are written as
 * files into a ClipboardData folder under the application's temp data root, and only a small
 * ClipboardData record is placed on the clipboard. The Copy overloads write the files first and
 * set the clipboard last. The GetClipboardInfo methods read the record back, accept it only from
 * the same application name and build version, and rebuild full file paths from the same temp
 * folder.
 */
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.Serialization;
using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Bellero.ScriptServices;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    ///     This service class maintains the clipboard with respect to
    ///     the Model Assets Copy/Cut/Paste command.
    /// </summary>
    public class ClipboardService : IClipboardService
    {
        /// <summary>
        /// Folder under the application temp data root that holds the clipboard backup files; each
        /// Copy empties it first.
        /// </summary>
        private const string ClipboardDataTempFolder = "ClipboardData";
        /// <summary>
        /// File name for the string-serialized data of a single or root backup; GetClipboardInfo
        /// always points ClipboardFilePath here.
        /// </summary>
        private const string ClipboardDataTempFileName = "ClipboardData.dat";
        /// <summary>
        /// Name format for each extra manifold backup file; the ObjectType name fills {0}, so a
        /// type named Foo gives ClipboardDataFoo.dat.
        /// </summary>
        private const string ClipboardDataTempFileNameFormat = "ClipboardData{0}.dat";

        private readonly IUIServiceProvider _uiServiceProvider;
        /// <summary>
        /// GetClipboardDataTempRootPath resolves this on first use and then reuses it.
        /// </summary>
        private IAppEnvService _applicationService;

        public ClipboardService(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider;
        }

        /// <summary>
        /// These settings are read once, when the type is first used. Each copy is stamped with
        /// them and each paste compares them, so data from another application or build is ignored.
        /// </summary>
        private static readonly string ApplicationBuildVersion = ConfigurationManager.AppSettings["BuildVersion"];
        private static readonly string ApplicationName = ConfigurationManager.AppSettings["AppName"];

        public async Task Copy(BackupData dataToCopy, CancellationToken cancellationToken = default)
        {
            if (dataToCopy == null)
            {
                throw new ArgumentNullException(nameof(dataToCopy));
            }
            var clipboardData = new ClipboardData()
            {
                ApplicationName = ApplicationName,
                BuildVersion = ApplicationBuildVersion,
                ObjectType = dataToCopy.ObjectType,
                Metadata = dataToCopy.Metadata
            };

            // Clears the temp folder, which removes the files of any earlier copy, then writes
            // this backup with its string data in ClipboardData.dat.
            await BackupDataCreator.PrepareBackup(dataToCopy, GetClipboardDataTempRootPath(), new BackupOptions()
            {
                ClearRootFolderBeforeTakingBackup = true,
                OverwriteIfConflict = true,
                PreferredFileNameForStringSerializedData = ClipboardDataTempFileName,
                PropertyObjectSerializer = _uiServiceProvider.Resolve<IPropertyObjectSerializer>() //HACK
            }).ConfigureAwait(true);
            // The record is set only after the files exist, so a paste that sees it finds its
            // files in place.
            Clipboard.SetDataObject(clipboardData);
        }

        public async Task Copy(IManifoldBackupData multipleBackupToCopy, CancellationToken cancellationToken = default)
        {
            if (multipleBackupToCopy == null)
            {
                throw new ArgumentNullException(nameof(multipleBackupToCopy));
            }

            // With no root backup nothing is written and the clipboard is left as it was.
            if (multipleBackupToCopy.RootBackupData == null)
            {
                return;
            }

            var clipboardData = new ClipboardData()
            {
                ApplicationName = ApplicationName,
                BuildVersion = ApplicationBuildVersion,
                ObjectType = multipleBackupToCopy.ObjectType,
                Metadata = multipleBackupToCopy.Metadata
            };

            // The root backup goes first because it is the only write that clears the folder; the
            // writes in the loop below keep its file.
            await BackupDataCreator.PrepareBackup(multipleBackupToCopy.RootBackupData, GetClipboardDataTempRootPath(), new BackupOptions()
            {
                ClearRootFolderBeforeTakingBackup = true,
                OverwriteIfConflict = true,
                PreferredFileNameForStringSerializedData = ClipboardDataTempFileName,
                PropertyObjectSerializer = _uiServiceProvider.Resolve<IPropertyObjectSerializer>() //HACK
            }).ConfigureAwait(true);

            var fileNames = new Dictionary<ObjectType, string>(multipleBackupToCopy.BackupDataColl.Count);

            foreach (var backupData in multipleBackupToCopy.BackupDataColl)
            {
                var fileName = string.Format(CultureInfo.InvariantCulture,
                                             ClipboardDataTempFileNameFormat,
                                             backupData.ObjectType.ToString());
                // Clearing is off here so earlier files, including the root's, survive. Two
                // entries with the same ObjectType share one file name, and the later one
                // overwrites both the file and the dictionary entry.
                await BackupDataCreator.PrepareBackup(backupData, GetClipboardDataTempRootPath(), new BackupOptions()
                {
                    ClearRootFolderBeforeTakingBackup = false,
                    OverwriteIfConflict = true,
                    PreferredFileNameForStringSerializedData = fileName,
                    PropertyObjectSerializer = _uiServiceProvider.Resolve<IPropertyObjectSerializer>() //HACK
                }).ConfigureAwait(true);
                fileNames[backupData.ObjectType] = fileName;
            }

            // The paste side finds each extra file by its ObjectType; it finds the root file by
            // its fixed name.
            clipboardData.BackupFileNames = fileNames;
            Clipboard.SetDataObject(clipboardData);
        }

        public ClipboardInfo GetClipboardInfo()
        {
            try
            {
                var dataObject = Clipboard.GetDataObject();
                var clipboardData = dataObject?.GetData(typeof(ClipboardData)) as ClipboardData;

                if (!IsClipboardDataCompatibleWithCurrentApplication(clipboardData))
                {
                    return null;
                }

                var clipboardInfo = new ClipboardInfo()
                {
                    ClipboardData = clipboardData,
                    ClipboardFilePath = Path.Combine(GetClipboardDataTempRootPath(), ClipboardDataTempFileName)
                };

                if (clipboardData?.BackupFileNames?.Any() == true)
                {
                    // Maps each ObjectType to the full path of its file in the temp folder,
                    // alongside the root path set above.
                    clipboardInfo.ManifoldClipboardFilePaths.AddRange(clipboardData.BackupFileNames.ToDictionary(e => e.Key, e => Path.Combine(GetClipboardDataTempRootPath(), e.Value)));
                }

                return clipboardInfo;
            }
            catch (Exception)
            {
                // Any exception while reading the clipboard or building paths is reported the same
                // way as incompatible data: null.
                return null;
            }
        }

        public IList<ClipboardInfo> GetClipboardInfoManifoldBackup()
        {
            try
            {
                var dataObject = Clipboard.GetDataObject();
                var clipboardData = dataObject?.GetData(typeof(ClipboardData)) as ClipboardData;

                if (!IsClipboardDataCompatibleWithCurrentApplication(clipboardData))
                {
                    return null;
                }

                var clipboardInfos = new List<ClipboardInfo>();
                // Unlike GetClipboardInfo, the result lists only the extra manifold files, one
                // ClipboardInfo each, and never the root file. A copy without extra files gives an
                // empty list, while incompatible data or an exception gives null.
                if (clipboardData?.BackupFileNames?.Any() != true)
                {
                    return clipboardInfos;
                }

                clipboardData.BackupFileNames.ForEach(c => clipboardInfos.Add(new ClipboardInfo()
                {
                    ClipboardData = clipboardData,
                    ClipboardFilePath = Path.Combine(GetClipboardDataTempRootPath(), c.Value)
                }));
                return clipboardInfos;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsClipboardDataCompatibleWithCurrentApplication(ClipboardData clipboardData)
        {
            // Both values must match exactly, so content copied under a different build version
            // cannot be pasted.
            return clipboardData != null &&
                    (clipboardData.ApplicationName == ApplicationName) &&
                    (clipboardData.BuildVersion == ApplicationBuildVersion);
        }

        private string GetClipboardDataTempRootPath()
        {
            // The service is fetched on the first path request rather than in the constructor,
            // then kept in the field.
            if (_applicationService == null)
            {
                _applicationService = _uiServiceProvider.Resolve<IDomainServiceProvider>().GetService<IAppEnvService>();
            }

            return Path.Combine(_applicationService.ApplicationTempDataRootPath, ClipboardDataTempFolder);
        }
    }
}
