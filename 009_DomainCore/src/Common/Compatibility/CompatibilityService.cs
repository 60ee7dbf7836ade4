/*
 * Converts a project on disk to the current format after checking that the working directory is
 * writable and copying the project file to a numbered backup. Projects older than the 3.4
 * migration version run the legacy migrations and then the 3.4 migrator, which share a
 * LegacyMigrationContext. Leftover legacy files are then deleted and the recorded changes are
 * gathered into the result. Newer projects run through MigrationAggregator alone and return only
 * its after-load migrations. Access, backup and path-length failures surface as
 * CompatibilityException with a specific error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Properties;
namespace Domain.Core.Common.Compatibility
{
    internal class CompatibilityService : ICompatibilityService
    {
        /// <summary>
        /// Shared dependencies handed to the migrators built on both conversion paths.
        /// </summary>
        private readonly IServiceDependencies _serviceDependencies;


        /// <summary>
        /// Paths of this many characters or more are rejected for the project, the backup file and
        /// the access check.
        /// </summary>
        private const int MaxProjectPathLength = 260;
        /// <summary>
        /// Suffix that marks backup copies. A name that already contains it is renumbered rather
        /// than suffixed again.
        /// </summary>
        private const string BackupString = "_backup";

        /// <summary>
        /// Matches an underscore and digits with no digit anywhere after them, so it matches at
        /// most once, on the last underscore-number group. Plant_backup_3 matches _3;
        /// Plant_2_backup matches _2.
        /// </summary>
        private static readonly Regex FileVersionRex = new Regex(@"_(\d+)(?!.*\d)");

        /// <summary>
        /// Constructor for CompatibilityService
        /// </summary>
        /// <param name="serviceDependencies">Serivce dependency object</param>
        public CompatibilityService(IServiceDependencies serviceDependencies)
        {
            _serviceDependencies = serviceDependencies;
        }

        /// <summary>
        /// Convert the project
        /// </summary>
        /// <param name="projectFilePath">projectFilePath</param>
        /// <param name="projectWorkingDirectory">projectWorkingDirectory</param>
        /// <param name="fromVersion">fromVersion</param>
        /// <param name="toVersion">toVersion</param>
        /// <param name="progressReporter">progressReporter</param>
        /// <returns>already converted or not</returns>
        public Task<ProjectConversionResult> ConvertAsync(
            string projectFilePath,
            string projectWorkingDirectory,
            Version fromVersion,
            Version toVersion,
            ProgressReporter progressReporter)
        {
            // This method is not async, so the validation, access and backup exceptions are thrown
            // from the call itself, not from the returned task.
            if (string.IsNullOrEmpty(projectFilePath) || !File.Exists(projectFilePath))
            {
                throw new InvalidOperationException("Invalid Project file");
            }

            if (string.IsNullOrEmpty(projectWorkingDirectory) || !Directory.Exists(projectWorkingDirectory))
            {
                throw new InvalidOperationException("Invalid Project working directory");
            }

            // The access check and the backup run before any migration, so the copy holds the
            // project file as it was before migrators edit it.
            CheckFileAccess(projectFilePath, projectWorkingDirectory);

            BackupProjectFile(projectFilePath);

            var convertFrom = fromVersion;

            // Versions below MigrateVersion_To_3_4.VersionNo take the legacy path; equal or later
            // versions take the newer one.
            if (convertFrom < MigrateVersion_To_3_4.VersionNo)
            {
                return this.ConvertProjectCreatedPriorTo_3_4(projectWorkingDirectory, progressReporter, convertFrom);
            }

            return this.ConvertProjectCreatedIn_3_4_OrLaterVersions(projectWorkingDirectory, progressReporter, convertFrom);
        }

        /// <summary>
        /// The LegacyMigrationAggregator runs first and fills the shared LegacyMigrationContext. A
        /// MigrationContext then wraps that context for MigrateVersion_To_3_4, which also receives
        /// the aggregator's effective migrations count. Cleanup and change gathering run only after
        /// both stages complete.
        /// </summary>
        private async Task<ProjectConversionResult> ConvertProjectCreatedPriorTo_3_4(string projectWorkingDirectory, ProgressReporter progressReporter, Version convertFrom)
        {
            LegacyMigrationContext legacyMigrationContext = new LegacyMigrationContext();

            LegacyMigrationAggregator migrationAggregator = new LegacyMigrationAggregator(this._serviceDependencies, convertFrom, projectWorkingDirectory, legacyMigrationContext, progressReporter);
            await migrationAggregator.ConvertAsync(progressReporter).ConfigureAwait(false);

            MigrationContext migrationContext = new MigrationContext(projectWorkingDirectory, this._serviceDependencies, legacyMigrationContext, convertFrom);
            MigrateVersion_To_3_4 migrateVersion34Converter = new MigrateVersion_To_3_4(migrationContext);
            await migrateVersion34Converter.ConvertAsync(progressReporter, migrationAggregator.EffectiveMigrationsCount).ConfigureAwait(false);

            PerformPostConversionCleanUp(migrationContext);

            return PrepareAllChanges(migrationContext, migrationAggregator.AfterLoadMigrationItems);
        }

        /// <summary>
        /// All collaborators are built from the working directory and the work is delegated to
        /// MigrationAggregator. The result carries no change, binding or script information and is
        /// flagged as not legacy.
        /// </summary>
        private async Task<ProjectConversionResult> ConvertProjectCreatedIn_3_4_OrLaterVersions(string projectWorkingDirectory, ProgressReporter progressReporter, Version convertFrom)
        {
            MigrationDependency migrationDependency = new MigrationDependency(projectWorkingDirectory, this._serviceDependencies, new LegacyDbMigratorFactory(projectWorkingDirectory), new LegacyFileMigrator(projectWorkingDirectory), convertFrom, progressReporter);
            MigrationAggregator migrationAggregator = new MigrationAggregator(migrationDependency);
            await migrationAggregator.ConvertAsync().ConfigureAwait(false);

            return new ProjectConversionResult(null, null, null, null, migrationAggregator.AfterLoadMigrations, isLegacyProject: false);
        }

        /// <summary>
        /// Deletes the listed legacy files from the working directory and skips any that do not
        /// exist. An exception from File.Delete propagates to the caller.
        /// </summary>
        private static void PerformPostConversionCleanUp(MigrationContext migrationContext)
        {
            IEnumerable<string> unusedFilesInProject = new List<string>()
            {
                "Alarm.Binding.dat",
                "Validations.dat",
                "Converters.dat",
                "RecipeControls.dat",
                "Recipe.Binding.dat",
                "Target.Binding.dat",
                "Variable.Binding.dat",
                "[Content_Types].xml",
                 "SystemKeypad.inf",
                 "scripts.inf",
                 "hierarchy.inf",
                 "contents.inf"
            }.Select(legacyFile => Path.Combine(migrationContext.ProjectWorkingDirectory, legacyFile));

            foreach (var file in unusedFilesInProject.Where(File.Exists))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Merges graphical object and screen property changes from the cache, then each screen's
        /// change set, into one grouped collection. The result also carries the context's bindings
        /// and script rename and script-to-block information.
        /// </summary>
        private static ProjectConversionResult PrepareAllChanges(MigrationContext migrationContext, IList<IAfterLoadMigrationItem> afterLoadMigrationItems)
        {
            GroupedChangeInfoCollection groupedChangeInfoCollection = new GroupedChangeInfoCollection();

            ChangeInfoCollection objectChanges = migrationContext.Cache.GetAllChanges(ObjectType.GraphicalObject, ObjectType.ScreenProperties);
            groupedChangeInfoCollection.AddChanges(objectChanges);

            var allScreenChanges = migrationContext.Cache.GetAllScreenChanges();
            foreach (var screenChange in allScreenChanges)
            {
                groupedChangeInfoCollection.AddChanges(screenChange);
            }

            return new ProjectConversionResult(groupedChangeInfoCollection, migrationContext.GetValidBindings(), migrationContext.GetAllTextScriptRenameInfo(), migrationContext.GetAllTextScriptToBlockConversionInfo(), afterLoadMigrationItems, isLegacyProject: true);
        }

        /// <summary>
        /// Method to backup project file
        /// </summary>
        /// <param name="sourcePath">Source path of the project file</param>
        private static void BackupProjectFile(string sourcePath)
        {
            // Validate path
            if (IsPathTooLong(sourcePath) || !File.Exists(sourcePath))
            {
                throw new CompatibilityException(CompatibilityErrorCodes.BackupFailed, null);
            }

            // File name and extension
            var extension = Path.GetExtension(sourcePath)?.TrimStart('.');
            // The extension is kept without its dot and re-added later; C:\p\Line.prj gives
            // fileName Line and extension prj.
            var fileName = Path.GetFileNameWithoutExtension(sourcePath);

            // Destination path
            var destinationPath = FindUnusedBackupFileName(Path.GetDirectoryName(sourcePath), fileName, extension);

            // Any failure of the length check or the copy, including an existing destination or
            // denied access, is rethrown as BackupFailed.
            try
            {
                if (IsPathTooLong(destinationPath))
                {
                    throw new CompatibilityException(CompatibilityErrorCodes.BackupFailed, null);
                }

                File.Copy(sourcePath, destinationPath);
            }
            catch
            {
                throw new CompatibilityException(CompatibilityErrorCodes.BackupFailed, null);
            }

            // ReadOnly check - because the project may be created from a shared location
            if (IsProjectFileReadOnly(sourcePath))
            {
                RemoveReadOnlyAttribute(sourcePath); //// Project will be edited during migration
            }
        }

        /// <summary>
        /// Method to check whether project file is read only or not
        /// </summary>
        /// <param name="filePath">Full file path</param>
        /// <returns>True, if project file is read only</returns>
        private static bool IsProjectFileReadOnly(string filePath)
        {
            bool isReadOnly = false;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                isReadOnly = fileInfo.IsReadOnly;
            }

            return isReadOnly;
        }

        /// <summary>
        /// Method to remove the read only attribute of project file
        /// </summary>
        /// <param name="filePath">File path</param>
        private static void RemoveReadOnlyAttribute(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            FileInfo file = new FileInfo(filePath);
            file.IsReadOnly = false;
        }

        /// <summary>
        /// Find unused backup file name
        /// <para>Appends _1 or _2....</para>
        /// </summary>
        /// <param name="directoryPath">Directory path</param>
        /// <param name="fileName">File path</param>
        /// <param name="extension">File extension</param>
        /// <returns>Unused file path</returns>
        private static string FindUnusedBackupFileName(string directoryPath, string fileName, string extension)
        {
            // Builds name_backup_N.ext with the first N not yet taken, so Line starts at
            // Line_backup_1.prj. A name already containing _backup has its last _N removed and
            // continues from the number FindVersionNumber reads. If that is 3, the first try is
            // Line_backup_4.prj. Each existing file moves N up by one.
            var counterFromFileName = 0;

            var tempName = fileName;

            if (tempName.Contains(BackupString))
            {
                counterFromFileName = FindVersionNumber(tempName);

                tempName = FileVersionRex.Replace(tempName, string.Empty);
            }
            else
            {
                tempName += BackupString;
            }

            var destinationPath = Path.Combine(directoryPath, tempName + @"_" + (++counterFromFileName) + @"." + extension);

            while (File.Exists(destinationPath))
            {
                destinationPath = Path.Combine(directoryPath, tempName + @"_" + (++counterFromFileName) + @"." + extension);
            }

            return destinationPath;
        }

        /// <summary>
        /// Finds the version number on the file name
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Version number</returns>
        private static int FindVersionNumber(string fileName)
        {
            // The underscore is replaced by a space before parsing. The method returns 0 when
            // there is no match or parsing fails.
            var matches = FileVersionRex.Matches(fileName);
            if (matches.Count > 0)
            {
                if (matches[0].ToString().Replace(@"_", " ").TryParseToInt32(out var versionNumber))
                {
                    return versionNumber;
                }
            }

            return 0;
        }

        /// <summary>
        /// A null path counts as not too long, because the lifted comparison with null is false.
        /// </summary>
        private static bool IsPathTooLong(string filePath)
        {
            return filePath?.Length >= MaxProjectPathLength;
        }

        /// <summary>
        /// Method to check write access of current project file location and write access to project file
        /// </summary>
        /// <param name="projectFilePath">Project file path</param>
        /// <param name="projectWorkingDirectory">Project's working directory</param>
        private static void CheckFileAccess(string projectFilePath, string projectWorkingDirectory)
        {
            // If projectFilePath is rooted, Path.Combine returns it unchanged, so only its own
            // length is measured.
            if (IsPathTooLong(Path.Combine(projectWorkingDirectory, projectFilePath)))
            {
                throw new CompatibilityException(CompatibilityErrorCodes.FileCreationFailedOtherIssue, null);
            }

            // Probes write access by creating a uniquely named file in the working directory and
            // setting its length to twice the project file's size, 4 MB for a 2 MB project, then
            // deleting it.
            const int sizeMultiplier = 2;
            bool fileCreationFailure = false;
            var filePath = System.IO.Path.Combine(projectWorkingDirectory, "temp_" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    fileStream.SetLength(new FileInfo(projectFilePath).Length * sizeMultiplier);
                }

                // Created file will be deleted immediately without flushing
                File.Delete(filePath);
            }
            catch (UnauthorizedAccessException)
            {
                // Denied access, other I/O errors and any other exception each map to their own
                // error code.
                fileCreationFailure = true;
                throw new CompatibilityException(CompatibilityErrorCodes.FileCreationFailedUnauthorizedAccessException, null);
            }
            catch (IOException)
            {
                throw new CompatibilityException(CompatibilityErrorCodes.FileCreationFailedIoException, null);
            }
            catch (Exception)
            {
                throw new CompatibilityException(CompatibilityErrorCodes.FileCreationFailedOtherIssue, null);
            }
            finally
            {
                // Removes a probe file left behind by a failure after creation. This is skipped
                // when access was denied.
                if (!fileCreationFailure && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }
    }
}
