/*
 * Round-trips one user group through a password-keyed user database. The group is added to a new
 * project, exported, deleted from the project and imported from the same file with the same
 * password. The test then checks that the project's groups are exactly that one name again. The
 * project is closed in finally, so the next test in the collection starts with none open.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.UserManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The user export writes a password-keyed database through the start's IDbWriterFactory; the user import reads it
    /// back through its IDbReaderFactory.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class UserTransferTests
    {
        private readonly DomainFixture _fixture;

        public UserTransferTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task ExportedUserGroupsAreImportedBack()
        {
            var projectService = _fixture.Get<IProjectService>();
            await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
            try
            {
                // The store is built once from the current project id. The service and the factory
                // share it.
                var store = new StoreInfo { StoreType = StoreType.Project, StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value };
                var users = _fixture.Get<IServiceFactory>().GetService<IUserManagementService>(store);
                var group = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<UserGroup>(ObjectType.UserGroup, name: "Operators", storeInfo: store);
                // The group gets a fresh unique id before it is added.
                group.UniqueId = Guid.NewGuid();
                await users.AddRangeAsync(new[] { group });
                var path = Path.Combine(_fixture.Folder, "Users.db");
                // SecureString takes its characters one at a time through AppendChar. The same
                // instance serves both the export and the import.
                var password = new SecureString();
                foreach (var c in "secret")
                {
                    password.AppendChar(c);
                }

                var export = await users.ExportAsync(new UserExportParams(path) { Password = password }, new ProgressReporter(_ => { }));
                // The group is deleted before the import, so only the import can bring it back.
                await users.DeleteByIdsAsync<UserGroup>(new[] { group.UniqueId });
                var import = await users.ImportAsync(new UserImportParams(path, password, store, new ProgressReporter(_ => { })));

                Assert.False(export.HasError);
                // Status is compared as an int, so the enum value is cast.
                Assert.Equal((int)UserImportResultStatus.Success, import.Status);
                // The groups read after the import must be exactly the one named Operators.
                Assert.Equal(new[] { "Operators" }, (await users.GetByFilterAsync<UserGroup>().ToListAsync()).Select(g => g.Name));
            }
            finally
            {
                await projectService.CloseProjectAsync();
            }
        }
    }
}
