/*
 * Every test but the page-limit one creates a project from the first en-US template through the
 * shared fixture's project service, resolves the target, alarm or logging service from the
 * fixture, and closes the project in a finally block. The alarm and logging services are bound to
 * the store of that project, which CreateProjectAsync returns. The page-limit test needs no
 * project: it writes files into a folder tree under the fixture's folder and checks them against a
 * TargetLimits given its own page size and capacity.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The target: the current target, a change of target, the storage info and its size calculation, the generated
    /// files' size counted in whole pages against the target's limit.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class TargetJobTests
    {
        private readonly DomainFixture _fixture;
        private readonly IProjectService _projectService;

        /// <summary>
        /// The fixture is shared by the whole collection, so the project service resolved here is
        /// the same one the other tests of the collection use.
        /// </summary>
        public TargetJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            _projectService = fixture.Get<IProjectService>();
        }

        [Fact]
        public async Task TheBrandsDefaultTargetIsCurrentUntilTheTargetIsChanged()
        {
            await CreateProjectAsync();
            // The close in finally runs even when an assertion fails, so no project is left open
            // for the next test in the collection.
            try
            {
                var service = _fixture.Get<ITargetService>();
                var current = await service.GetCurrentTargetAsync();
                Assert.Equal(("ST6000", "ST-6500WAD", "1280 x 800"), (current.Series, current.Model, current.Resolution));

                // The target is changed within the same series, from the ST-6500WAD to the
                // ST-6400WAD.
                var changed = await service.ChangeTargetAsync("ST6000", "ST-6400WAD", null);

                // Assert.Same shows that ChangeTargetAsync updates and returns the very object
                // GetCurrentTargetAsync gave, so a caller holding it sees the new model and
                // resolution.
                Assert.Same(current, changed);
                Assert.Equal(("ST6000", "ST-6400WAD", "800 x 480"), (changed.Series, changed.Model, changed.Resolution));
                // Reading the current target again checks that the change outlives the returned
                // object.
                Assert.Equal("ST-6400WAD", (await service.GetCurrentTargetAsync()).Model);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task TheStorageInfoCountsTheOperationLogOnceItIsEnabled()
        {
            var store = await CreateProjectAsync();
            try
            {
                var service = _fixture.Get<ITargetService>();
                var before = await service.GetTargetStorageInfoAsync();
                var alarmService = _fixture.Get<IServiceFactory>().GetService<IAlarmService>(store);
                var operationLog = await alarmService.GetOperationLogAsync();
                var patch = _fixture.Get<IPatchFactory>().CreatePatch<OperationLog>(operationLog.UniqueId);
                // The patch addresses the flag by its property path on the operation log object.
                patch.Replace("OperationLog.Enabled", true);
                await alarmService.ApplyPatchAsync(patch);

                var after = await service.GetTargetStorageInfoAsync();

                Assert.Equal(new[] { "DATABASE_STORAGE_SRAM", "DATABASE_STORAGE_USB", "DATABASE_STORAGE_SDCARD" }, after.Select(s => s.StorageKey));
                // Before the flag is set, the SRAM entry counts no operation log.
                Assert.Equal(0, before[0].OperationLogDbSize);
                var sram = after[0];
                // 1000 × 520 + 2558 = 522558 bytes, and 522558 / 1024 ≈ 510.31 KB.
                Assert.Equal((1000 * 520 + 2558) / 1024d, sram.OperationLogDbSize);
                Assert.Equal(512, sram.SRAM);
                // The total is the sum of the five parts, with nothing else added.
                Assert.Equal(sram.AlarmDbSize + sram.DataLoggingLogDbSize + sram.OperationLogDbSize + sram.VariableDbSize + sram.ApplicationSize,
                    sram.TotalMemorySize);
                // The second entry, USB, holds nothing, so its total is 0.
                Assert.Equal(0, after[1].TotalMemorySize);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task TheStorageInfoCountsALoggingGroupWithoutAName()
        {
            var store = await CreateProjectAsync();
            try
            {
                var loggingService = _fixture.Get<IServiceFactory>().GetService<ILoggingService>(store);
                var group = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup, null, "Group1", store);
                await loggingService.AddAsync(group);
                var patch = _fixture.Get<IPatchFactory>().CreatePatch<LoggingGroup>(group.UniqueId);
                // The empty name is the case under test: the size must still count the group.
                patch.Replace("Name", "");
                await loggingService.ApplyPatchAsync(patch);

                var sram = (await _fixture.Get<ITargetService>().GetTargetStorageInfoAsync())[0];

                // The database header, the group header and a 43-byte header for each record.
                Assert.Equal((2048 + 2048 + 43 * group.MaxRecord) / 1024d, sram.DataLoggingLogDbSize);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public void AGeneratedFileJustOverOnePageTakesTwoPages()
        {
            var root = Path.Combine(_fixture.Folder, "TargetLimits");
            Directory.CreateDirectory(Path.Combine(root, "application"));
            Directory.CreateDirectory(Path.Combine(root, "data", "SharedBT"));
            // 4097 bytes is one page of 4096 plus one byte, so the file takes 2 pages.
            File.WriteAllBytes(Path.Combine(root, "application", "screen.bin"), new byte[4097]);
            // The target holds 3 × 4096 = 12288 bytes, that is 3 pages.
            var limits = new TargetLimits(null) { PageSize = 4096, ProjectFileSize = 3 * 4096 };

            // 2 pages fit within 3.
            Assert.True(limits.IsGeneratedFileSizeWithinTargetLimit(root));
            // The byte total would be 2 × 4097 = 8194, under the 12288 limit; only counting each
            // file in whole pages makes the check fail.
            File.WriteAllBytes(Path.Combine(root, "data", "SharedBT", "table.bin"), new byte[4097]);
            // 2 + 2 pages are more than the 3 pages the target holds.
            Assert.False(limits.IsGeneratedFileSizeWithinTargetLimit(root));
        }

        private async Task<StoreInfo> CreateProjectAsync()
        {
            await _projectService.CreateProjectAsync(_projectService.GetProjectTemplates("en-US").First());
            // CurrentProjectId.Value throws if no project is current, so this runs only after the
            // project is created.
            return new StoreInfo { StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
        }
    }
}
