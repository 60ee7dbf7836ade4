/*
 * Checks the fixture's container from two sides. The first test checks that each host-facing
 * interface resolves to the expected concrete class, or for the script provider to its shared
 * instance. The second test checks that a project made from the first en-US template keeps its
 * settings id through a save, a close and a reopen. It closes the project in a finally block, so a
 * failed assertion still leaves the project service with no project open for the next test in the
 * collection.
 */
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Bellero.Core.Events;
using Bellero.Core.ImportReaderWriter;
using Bellero.Core.ScreenDesign;
using Bellero.ScriptServices;
using Bellero.Shared.Interfaces;
using Bellero.UI.Shared.Download;
using Domain.Core.Common;
using Domain.Core.DownloadManagement;
using Domain.Core.Helpers;
using Domain.Core.ImportExport;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using SymbolSharing.SymbolSharingModule;
using TransferManagerInterface;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The program's start: the registration App.Main calls gives the domain its own and the host services, and a
    /// project is created, saved, closed and reopened through them.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class StartTests
    {
        private readonly DomainFixture _fixture;

        public StartTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheHostServicesResolveFromTheDomainContainer()
        {
            Assert.IsType<EventManagerImpl>(_fixture.Get<IEventManager>());
            Assert.IsType<CsvWriter>(_fixture.Get<ICsvWriter>());
            Assert.IsType<CsvReaderFactory>(_fixture.Get<ICsvReaderFactory>());
            Assert.IsType<SqliteDbWriterFactory>(_fixture.Get<IDbWriterFactory>());
            Assert.IsType<SqliteDbReaderFactory>(_fixture.Get<IDbReaderFactory>());
            Assert.IsType<ColorSetService>(_fixture.Get<IColorSetService>());
            // Assert.Same rather than IsType: the container must hand out the provider's static
            // Instance itself, not a new object of the same class.
            Assert.Same(ScriptProvider.Instance, _fixture.Get<IScriptProvider>());
            Assert.IsType<DefaultValueProviderFactory>(_fixture.Get<IDefaultValueProviderFactory>());
            Assert.IsType<Bellero.Core.ImageConverter>(_fixture.Get<IImageConverter>());
            Assert.IsType<Bellero.UI.Shared.Helpers.ImageValidator>(_fixture.Get<IImageValidator>());
            Assert.IsType<Bellero.Core.DbCryptoService>(_fixture.Get<IDbCryptoService>());
            Assert.IsType<CommonData>(_fixture.Get<ICommonData>());
            // The language is checked by value. It is the same culture the tests pass when they
            // ask for project templates.
            Assert.Equal("en-US", _fixture.Get<IApplicationLanguageState>().GetApplicationLanguage());
            Assert.IsType<SymbolDataReader>(_fixture.Get<ISymbolDataReader>());
            Assert.IsType<TransferManager>(_fixture.Get<ITransferManager>());
        }

        [Fact]
        public async Task AProjectIsCreatedFromATemplateSavedClosedAndReopened()
        {
            var projectService = _fixture.Get<IProjectService>();
            var template = projectService.GetProjectTemplates("en-US").First();
            // The extension is taken from the app environment service, so the file is saved under
            // the extension the program uses for project files.
            var path = Path.Combine(_fixture.Folder, "Start" + _fixture.Get<IAppEnvService>().ProjectFileExtension);

            await projectService.CreateProjectAsync(template);
            // The id is read while the project is still open, so it can be compared after the
            // reopen.
            var projectId = projectService.GetProjectSettings().UniqueId;
            await projectService.SaveProjectAsync(path);
            await projectService.CloseProjectAsync();

            // The password callback returns false. The second callback returns true for any
            // from/to pair it is given. The progress reporter discards every report.
            var result = await projectService.OpenProjectAsync(path, (ref SecureString password, ref string hint, string error) => false,
                (from, to) => true, new ProgressReporter(_ => { }));
            try
            {
                // An Opened status together with the same settings id shows that the saved file
                // was read back, not that a new project was made.
                Assert.Equal(ProjectOpenState.Opened, result.Status);
                Assert.Equal(projectId, projectService.GetProjectSettings().UniqueId);
            }
            finally
            {
                await projectService.CloseProjectAsync();
            }
        }
    }
}
