/*
 * Checks the language service of a freshly created project: tables and texts round-trip through
 * add, update, delete and rename, the default table is set by Id, and tables and texts survive a
 * CSV export and an import into a second project. Each test creates a project from the first en-US
 * template and closes it in a finally block, because the shared fixture holds one open project at
 * a time. Services are taken from the service factory for the store of the project that is
 * currently open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.LanguageManagement;
using Domain.Core.ProjectManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Languages: tables and texts created, read, updated and deleted, the default table, CSV export and import.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class LanguageJobTests
    {
        private readonly DomainFixture _fixture;
        private readonly IProjectService _projectService;

        public LanguageJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            _projectService = fixture.Get<IProjectService>();
        }

        [Fact]
        public async Task TablesAndTextsAreCreatedReadUpdatedAndDeleted()
        {
            // The finally below closes this project even if an assertion fails, so the next test
            // can create its own.
            var service = await CreateProjectAsync();
            try
            {
                var (english, french) = await AddTablesAsync(service);
                await service.AddOrUpdateTextAsync(Text(1, english, "Hello", french, "Bonjour"));
                await service.AddOrUpdateTextAsync(Text(2, english, "Bye", french, "Au revoir"));
                // Id 1 is written a second time, so AddOrUpdateTextAsync replaces both texts of
                // the existing entry: "Hello"/"Bonjour" become "Hi"/"Salut".
                await service.AddOrUpdateTextAsync(Text(1, english, "Hi", french, "Salut"));
                var second = await service.GetByIdAsync(2);
                // Texts are fetched by their numeric Id but deleted by their UniqueId.
                await service.DeleteByIdAsync<LanguageText>(second.UniqueId);
                french.Name = "Francais";
                await service.UpdateAsync(french);
                // The default table is set and read back by its numeric Id, not by its UniqueId.
                await service.SetDefaultTableAsync(french.Id);

                var text = await service.GetByIdAsync(1);
                Assert.Equal("Hi", text.Texts[english.UniqueId]);
                Assert.Equal("Salut", text.Texts[french.UniqueId]);
                Assert.Null(await service.GetByIdAsync(2));
                // Sorting by Order yields creation order, and the rename of the second table is
                // visible.
                Assert.Equal(new[] { "English", "Francais" },
                    await service.GetByFilterAsync<LanguageTable>().OrderBy(t => t.Order).Select(t => t.Name).ToArrayAsync());
                Assert.Equal(french.Id, await service.GetDefaultTableIdAsync());

                await service.DeleteByIdAsync<LanguageTable>(english.UniqueId);
                // Deleting English leaves French as the only table, so the new project starts with
                // no tables of its own.
                Assert.Equal(new[] { french.UniqueId }, await service.GetByFilterAsync<LanguageTable>().Select(t => t.UniqueId).ToArrayAsync());
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task TheTablesAndTextsGoToACsvFileAndComeBackFromIt()
        {
            var csv = Path.Combine(_fixture.Folder, "Languages.csv");
            var service = await CreateProjectAsync();
            try
            {
                var (english, french) = await AddTablesAsync(service);
                // The comma and the double quotes in these texts test that export quotes fields
                // containing the separator and embedded quotes, and that import reads them back
                // intact.
                await service.AddOrUpdateTextAsync(Text(7, english, "Start, then stop", french, "Marche \"puis\" arrêt"));
                var exported = await service.Export(new ExportParams(csv) { Separator = "," }, new ProgressReporter(_ => { }));
                Assert.False(exported.HasError);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }

            // A second, new project receives the import, so any table or text found afterwards
            // comes from the file.
            service = await CreateProjectAsync();
            try
            {
                var imported = await service.Import(new ImportParams(csv, ImportFileType.Csv, StoreInfo(), new ProgressReporter(_ => { })));

                // On failure, InformationKey is shown as the assertion message.
                Assert.True(imported.Imported, imported.InformationKey);
                var tables = await service.GetByFilterAsync<LanguageTable>().OrderBy(t => t.Order).ToListAsync();
                Assert.Equal(new[] { "English", "French" }, tables.Select(t => t.Name));
                var text = await service.GetByIdAsync(7);
                // The import creates new tables with new UniqueIds, so the texts are looked up
                // through the imported tables, in the same order.
                Assert.Equal("Start, then stop", text.Texts[tables[0].UniqueId]);
                Assert.Equal("Marche \"puis\" arrêt", text.Texts[tables[1].UniqueId]);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        private async Task<ILanguageService> CreateProjectAsync()
        {
            await _projectService.CreateProjectAsync(_projectService.GetProjectTemplates("en-US").First());
            // Called after the project exists, because StoreInfo reads CurrentProjectId.Value,
            // which throws while no project is open.
            return _fixture.Get<IServiceFactory>().GetService<ILanguageService>(StoreInfo());
        }

        private StoreInfo StoreInfo()
        {
            return new StoreInfo { StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
        }

        private static async Task<(LanguageTable English, LanguageTable French)> AddTablesAsync(ILanguageService service)
        {
            await service.AddAsync(new LanguageTable { Name = "English" });
            await service.AddAsync(new LanguageTable { Name = "French" });
            // Keyed by name, so both tables must have distinct names. ToDictionaryAsync throws on
            // a duplicate.
            var tables = await service.GetByFilterAsync<LanguageTable>().ToDictionaryAsync(t => t.Name);
            return (tables["English"], tables["French"]);
        }

        private static LanguageText Text(long id, LanguageTable first, string firstText, LanguageTable second, string secondText)
        {
            // The texts map each table's UniqueId to that table's text. Id is the number later
            // passed to GetByIdAsync.
            return new LanguageText(new Dictionary<Guid, string> { [first.UniqueId] = firstText, [second.UniqueId] = secondText }) { Id = id };
        }
    }
}
