/*
 * Tests the project service on the shared fixture's single project slot: listing templates,
 * creating, saving, closing and reopening projects. It also covers password and migration
 * callbacks, save and open failures with their error codes, and patching the project settings.
 * Every test that opens or creates a project closes it in a finally block, because the service
 * holds one project at a time and the next test needs it closed. OpenAsync accepts every
 * migration, while the migration test calls OpenProjectAsync itself so it can decline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Project jobs: templates, create (empty and from a template), save under the brand's extension (refused while no
    /// project is open, which leaves the service closed), close and reopen with the password and migration callbacks,
    /// the disk and lock errors, the project settings.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class ProjectJobTests
    {
        private readonly DomainFixture _fixture;
        private readonly IProjectService _projectService;
        private readonly IAppEnvService _appEnv;

        public ProjectJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            _projectService = fixture.Get<IProjectService>();
            _appEnv = fixture.Get<IAppEnvService>();
        }

        [Fact]
        public void TemplatesAreListedWithTheirLocalizedNames()
        {
            // Single asserts that each culture lists exactly one template.
            var localized = _projectService.GetProjectTemplates("en-US").Single();
            // For a culture without a localized display name, the display name falls back to the
            // template name.
            var unlocalized = _projectService.GetProjectTemplates("fr-FR").Single();

            Assert.Equal("Default", localized.ProjectTemplateName);
            Assert.Equal("Empty project", localized.ProjectTemplateDisplayName);
            Assert.Equal(".blu", Path.GetExtension(localized.ProjectTemplateFilePath));
            Assert.Equal("Default", unlocalized.ProjectTemplateDisplayName);
        }

        [Fact]
        public async Task SavingWithNoProjectOpenFailsAndAnEmptyProjectIsSavedUnderTheBrandsExtensionOnlyAndReopens()
        {
            var blue = Path.Combine(_fixture.Folder, "Empty.blu");
            // Saving with no project open fails and leaves the service closed, so a project can be created.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _projectService.SaveProjectAsync(blue));
            // Passing null creates an empty project instead of one from a template.
            await _projectService.CreateProjectAsync(null);
            // The UniqueId recorded here proves later that the reopened file is the same project.
            var projectId = _projectService.GetProjectSettings().UniqueId;
            try
            {
                await _projectService.SaveProjectAsync(blue);
                // A file name with another extension is refused with FileNameInvalid, and the
                // current path stays the .blu file just saved.
                await AssertSaveFailsAsync(ProjectSaveErrorCode.FileNameInvalid, Path.Combine(_fixture.Folder, "Empty.vxdz"));
                Assert.Equal(blue, _appEnv.CurrentProjectPath);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }

            // This project has no password, so a callback that declines still lets it open.
            var reopened = await OpenAsync(blue, (ref SecureString password, ref string hint, string error) => false);
            try
            {
                Assert.Equal(ProjectOpenState.Opened, reopened.Status);
                Assert.Equal(projectId, _projectService.GetProjectSettings().UniqueId);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task APasswordProtectedProjectOpensWithItsPasswordAndRefusesAWrongOne()
        {
            var path = Path.Combine(_fixture.Folder, "Protected.blu");
            await CreateFromTemplateAsync();
            // The password and hint are set on the settings before saving, so they are stored in
            // the file.
            _projectService.GetProjectSettings().Password = Secure("s3cret");
            _projectService.GetProjectSettings().PasswordHint = "the usual";
            await SaveAndCloseAsync(path);

            var hints = new List<string>();
            var opened = await OpenAsync(path, (ref SecureString password, ref string hint, string error) =>
            {
                hints.Add(hint);
                // The callback gets the stored hint and hands back the right password through its
                // ref parameter.
                password = Secure("s3cret");
                return true;
            });
            var reopenedSettings = _projectService.GetProjectSettings();
            Assert.Equal(ProjectOpenState.Opened, opened.Status);
            Assert.Equal("the usual", reopenedSettings.PasswordHint);
            Assert.True(reopenedSettings.EnablePassword);
            await _projectService.CloseProjectAsync();

            var errors = new List<string>();
            var refused = await OpenAsync(path, (ref SecureString password, ref string hint, string error) =>
            {
                errors.Add(error);
                password = Secure("guess");
                // The first call returns true (count 1) and lets the wrong guess be tried. The
                // second call returns false (count 2), so the open gives up.
                return errors.Count < 2;
            });

            // Only the first open records hints, so a single hint shows the password was asked for
            // once on that open.
            Assert.Equal(new[] { "the usual" }, hints);
            Assert.Equal(ProjectOpenState.PasswordNotGiven, refused.Status);
            // The first request carries an empty error, and the one after the rejected guess
            // carries "Password Mismatch Error".
            Assert.Equal(new[] { string.Empty, "Password Mismatch Error" }, errors);
            // A refused open leaves no project current.
            Assert.Null(_appEnv.CurrentProjectId);
        }

        [Fact]
        public async Task AnOlderProjectAsksForMigrationAndStaysClosedWhenItIsDeclined()
        {
            var path = Path.Combine(_fixture.Folder, "Older.blu");
            var appEnvInternal = (IAppEnvServiceInternal)_appEnv;
            await CreateFromTemplateAsync();
            appEnvInternal.AppBuildVersion = new Version(3, 5, 0, 0);
            try
            {
                await SaveAndCloseAsync(path);
            }
            finally
            {
                // Reset in finally so later tests run with the real version even if the save
                // fails.
                appEnvInternal.AppBuildVersion = null;
            }

            var asked = new List<(Version From, Version To)>();
            var result = await _projectService.OpenProjectAsync(path, (ref SecureString password, ref string hint, string error) => false,
                (from, to) =>
                {
                    asked.Add((from, to));
                    // Declining the migration stops the open. The result is then PasswordNotGiven,
                    // as asserted below.
                    return false;
                }, new ProgressReporter(_ => { }));

            Assert.Equal(ProjectOpenState.PasswordNotGiven, result.Status);
            Assert.Equal(new[] { (new Version(3, 5, 0, 0), new Version(3, 5, 100, 0)) }, asked);
            Assert.Null(_appEnv.CurrentProjectId);
        }

        [Fact]
        public async Task DiskAndLockErrorsAreReportedByTheirCodes()
        {
            var inUse = Path.Combine(_fixture.Folder, "InUse.blu");
            var readOnly = Path.Combine(_fixture.Folder, "ReadOnly.blu");
            var saved = Path.Combine(_fixture.Folder, "Saved.blu");
            await CreateFromTemplateAsync();
            try
            {
                // All three files are saved first so they exist before being locked, marked
                // read-only or reopened.
                await _projectService.SaveProjectAsync(readOnly);
                await _projectService.SaveProjectAsync(inUse);
                await _projectService.SaveProjectAsync(saved);
                File.SetAttributes(readOnly, FileAttributes.ReadOnly);

                // FileShare.None holds the file exclusively, so saving over it fails with
                // FileInUse.
                using (new FileStream(inUse, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    await AssertSaveFailsAsync(ProjectSaveErrorCode.FileInUse, inUse);
                }
                await AssertSaveFailsAsync(ProjectSaveErrorCode.FileReadOnly, readOnly);
                // A path inside the application's temp folder is refused as FilePathInvalid.
                await AssertSaveFailsAsync(ProjectSaveErrorCode.FilePathInvalid, Path.Combine(_appEnv.ApplicationTempPath, "InTemp.blu"));
                // A target whose folder does not exist is reported as FolderReadOnly.
                await AssertSaveFailsAsync(ProjectSaveErrorCode.FolderReadOnly, Path.Combine(_fixture.Folder, "Missing", "Project.blu"));
            }
            finally
            {
                await _projectService.CloseProjectAsync();
                // The read-only attribute is cleared even when an assertion fails, so the file
                // does not stay read-only.
                File.SetAttributes(readOnly, FileAttributes.Normal);
            }

            // A project file another program holds cannot be opened.
            using (new FileStream(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                var result = await OpenAsync(saved, (ref SecureString password, ref string hint, string error) => false);
                Assert.Equal(ProjectOpenState.FileInUse, result.Status);
            }

            // The open project holds its file: it can't be written over by another program until the project closes.
            var opened = await OpenAsync(saved, (ref SecureString password, ref string hint, string error) => false);
            try
            {
                Assert.Equal(ProjectOpenState.Opened, opened.Status);
                // While the project is open, an exclusive open of its file throws, which shows the
                // service keeps the file locked.
                Assert.Throws<IOException>(() => new FileStream(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
            // After the close, the same exclusive open succeeds, so the lock is released.
            new FileStream(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public async Task TheProjectSettingsTakeAPatchAndReportItsChanges()
        {
            await CreateFromTemplateAsync();
            try
            {
                var settings = _projectService.GetProjectSettings();
                // The patch is keyed by the settings' UniqueId and replaces two properties.
                var patch = _fixture.Get<IPatchFactory>().CreatePatch<ProjectSettings>(settings.UniqueId)
                    .Replace(s => s.PasswordHint, "ask the admin")
                    .Replace(s => s.EnableComplexPassword, true);

                var changes = await _projectService.ApplyPatchToProjectSettingAsync(patch);

                Assert.Equal("ask the admin", _projectService.GetProjectSettings().PasswordHint);
                Assert.True(_projectService.GetProjectSettings().EnableComplexPassword);
                var change = Assert.Single(changes.GetChanges(ChangeType.Updated));
                Assert.Equal(settings.UniqueId, change.ObjectId);
                // The changes come back as one Updated entry for the settings object, listing the
                // properties in patch order.
                Assert.Equal(new[] { "PasswordHint", "EnableComplexPassword" }, change.PropertyFullNames);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        /// <summary>
        /// The save must throw ProjectSaveException carrying the expected code. Any other exception
        /// fails the test.
        /// </summary>
        private async Task AssertSaveFailsAsync(ProjectSaveErrorCode expected, string path)
        {
            var exception = await Assert.ThrowsAsync<ProjectSaveException>(() => _projectService.SaveProjectAsync(path));
            Assert.Equal(expected, exception.ErrorCode);
        }

        private Task CreateFromTemplateAsync()
        {
            return _projectService.CreateProjectAsync(_projectService.GetProjectTemplates("en-US").First());
        }

        private async Task SaveAndCloseAsync(string path)
        {
            // The project is closed even when the save throws, so the following open starts with
            // nothing open.
            try
            {
                await _projectService.SaveProjectAsync(path);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        private Task<OpenProjectResult> OpenAsync(string path, PasswordRequestCallback passwordCallback)
        {
            // The migration callback accepts every migration, and progress reports are ignored.
            return _projectService.OpenProjectAsync(path, passwordCallback, (from, to) => true, new ProgressReporter(_ => { }));
        }

        /// <summary>
        /// Copies the text character by character into the SecureString that the settings and the
        /// password callback use.
        /// </summary>
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }

            return secure;
        }
    }
}
