/*
 * Each test creates a fresh project from the first en-US template, gets the user management
 * service for that project's store, and closes the project in a finally block, so tests in the
 * shared collection don't see each other's users. The private helpers build groups and users with
 * the property object factory and add them through the service. They also make patches through the
 * patch factory and read one object's validation entries. StoreInfo is rebuilt from the current
 * project id on each call, so it names whichever project was opened last.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.UserManagement;
using Domain.Core.ValidationSystem;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Users, groups and passwords: create, read, update, delete, a pasted group's clashing user name made unique, the
    /// password complexity rule, security levels, the user database export and import, the user settings.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class UserJobTests
    {
        private readonly DomainFixture _fixture;
        /// <summary>
        /// Kept in a field because every test opens and closes its projects through it.
        /// </summary>
        private readonly IProjectService _projectService;

        public UserJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
            _projectService = fixture.Get<IProjectService>();
        }

        [Fact]
        public async Task GroupsAndUsersAreCreatedReadUpdatedAndDeleted()
        {
            // Creating here and closing in finally brackets the test, so a failed assertion still
            // closes the project.
            var service = await CreateProjectAsync();
            try
            {
                var group = await AddGroupAsync(service, "Operators", 3);
                var user = await AddUserAsync(service, group, "alice", "pass1234");
                // Both updates go through patches keyed by object id. The reads below check that
                // the stored objects changed, not the local instances.
                await service.ApplyPatchAsync(Patch<User>(user.UniqueId).Replace(u => u.Password, "changed99"));
                await service.ApplyPatchAsync(Patch<UserGroup>(group.UniqueId).Replace(g => g.Level, 5));

                var read = await service.GetByIdAsync<User>(user.UniqueId);
                Assert.Equal("alice", read.Name);
                Assert.Equal(group.UniqueId, read.GroupId);
                Assert.Equal("changed99", read.Password);
                Assert.Equal(5, (await service.GetByIdAsync<UserGroup>(group.UniqueId)).Level);
                // The validation data for this user is empty with the template's settings in
                // place.
                Assert.Empty(await Errors(user.UniqueId));

                await service.DeleteByIdAsync<User>(user.UniqueId);
                // After deletion, GetByIdAsync gives null for the id.
                Assert.Null(await service.GetByIdAsync<User>(user.UniqueId));
                await service.DeleteByIdAsync<UserGroup>(group.UniqueId);
                // A count of zero shows that the new project holds no other groups once this one
                // is deleted.
                Assert.Equal(0, await service.GetAllCountAsync<UserGroup>());
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task APastedGroupWithAUserNameAlreadyStoredGetsAUniqueUserName()
        {
            var service = await CreateProjectAsync();
            try
            {
                // Local helper that makes a group holding one user in its Users list, both for the
                // current store. Neither is stored until AddAsync.
                UserGroup GroupWith(string name, string userName)
                {
                    var group = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<UserGroup>(ObjectType.UserGroup, null, name, StoreInfo());
                    group.Users.Add(_fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<User>(ObjectType.User, null, userName, StoreInfo()));
                    return group;
                }

                await service.AddAsync(GroupWith("Operators", "alice"));
                // A paste renames what clashes with stored names.
                await service.AddAsync(GroupWith("Shift", "alice"), new AddOperationOptions(AddOperationOption.CopyPaste));

                // Two users are expected. Comparing names while ignoring case shows that the
                // pasted user's name differs from the stored one beyond letter case.
                var names = (await service.GetByFilterAsync<User>().ToListAsync()).Select(u => u.Name).ToList();
                Assert.Equal(2, names.Count);
                Assert.Equal(2, names.Distinct(StringComparer.OrdinalIgnoreCase).Count());
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task AWeakPasswordIsRefusedOnceComplexityIsOn()
        {
            var service = await CreateProjectAsync();
            try
            {
                var group = await AddGroupAsync(service, "Operators", 2);
                // While complexity is still off, this short letters-and-digits password produces
                // no entry for the user.
                var weak = await AddUserAsync(service, group, "bob", "abc12");
                var strong = await AddUserAsync(service, group, "carol", "Str0ng!Pass");
                Assert.Empty(await Errors(weak.UniqueId));

                var settings = await service.GetUserSettingAsync();
                // Complexity is switched on after the weak user was stored. The assertion on the
                // weak user below shows that existing users are checked again, not only users
                // added afterwards.
                await service.ApplyPatchAsync(Patch<UserSettings>(settings.UniqueId).Replace(s => s.PasswordComplexity, 1));
                // A two-character password is added while complexity is on. It is checked against
                // the same message key as the existing weak user.
                var tooShort = await AddUserAsync(service, group, "dan", "ab");

                Assert.Contains("ERROR_MESSAGE_PASSWORD_COMPLEXITY", (await Errors(weak.UniqueId)).Select(e => e.ErrorMessageKey));
                Assert.Contains("ERROR_MESSAGE_PASSWORD_COMPLEXITY", (await Errors(tooShort.UniqueId)).Select(e => e.ErrorMessageKey));
                // A password mixing upper and lower case, digits and a symbol gets no entry under
                // the same setting.
                Assert.Empty(await Errors(strong.UniqueId));
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task ASecurityLevelIsValidUpToTheHighestGroupWithUsersAndGroupLevelsAreOneToNine()
        {
            var service = await CreateProjectAsync();
            try
            {
                // The levels are 4 for a group with a user, 8 for a group with no users and 10 for
                // a group outside one to nine.
                var engineers = await AddGroupAsync(service, "Engineers", 4);
                await AddUserAsync(service, engineers, "erin", "pass1234");
                await AddGroupAsync(service, "Empty", 8);
                var outOfRange = await AddGroupAsync(service, "Others", 10);

                // 4 is valid and 5 is not, although a group exists at 8. Only a group that has
                // users counts toward the highest valid level.
                Assert.True(await service.IsValidSecurityLevelAsync(4));
                Assert.False(await service.IsValidSecurityLevelAsync(5));
                Assert.Empty(await Errors(engineers.UniqueId));
                // The group at 10 gets validation entries and the group at 4 gets none, which sets
                // the group level range at one to nine.
                Assert.NotEmpty(await Errors(outOfRange.UniqueId));
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task TheUsersAreExportedToADatabaseAndImportedIntoAnotherProject()
        {
            // The database file sits in the fixture folder and outlasts the first project, so the
            // second project can import from it.
            var database = Path.Combine(_fixture.Folder, "Users.db");
            var service = await CreateProjectAsync();
            try
            {
                var group = await AddGroupAsync(service, "Maintenance", 6);
                await AddUserAsync(service, group, "dave", "pass1234");
                // No password is set on these export parameters. The second argument to
                // Assert.False is the failure message, so a failure shows the information key.
                var exported = await service.ExportAsync(new UserExportParams(database), new ProgressReporter(_ => { }));
                Assert.False(exported.HasError, exported.InformationKey);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }

            // The second fresh project has a store of its own, and StoreInfo now names it.
            // Whatever it holds afterwards can only come from the import.
            service = await CreateProjectAsync();
            try
            {
                // The null password matches the export, which set none.
                var imported = await service.ImportAsync(new UserImportParams(database, null, StoreInfo(), new ProgressReporter(_ => { })));

                Assert.True(imported.Imported, imported.InformationKey);
                // SingleAsync requires exactly one group with this name. The next SingleAsync
                // requires exactly one user in the whole project, which is the imported one.
                var group = await service.GetByNamesAsync<UserGroup>(new[] { "Maintenance" }).SingleAsync();
                Assert.Equal(6, group.Level);
                var user = await service.GetByFilterAsync<User>().SingleAsync();
                Assert.Equal("dave", user.Name);
                // The user's group id equals the imported group's id, so the link between user and
                // group survives the transfer.
                Assert.Equal(group.UniqueId, user.GroupId);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        [Fact]
        public async Task TheUserSettingsAreReadAndPatched()
        {
            var service = await CreateProjectAsync();
            try
            {
                var settings = await service.GetUserSettingAsync();
                // A new project already has user settings, with Enable off.
                Assert.False(settings.Enable);

                // In a new project, before any user or group: complexity also revalidates the users there are.
                var changes = await service.ApplyPatchAsync(Patch<UserSettings>(settings.UniqueId)
                    .Replace(s => s.Enable, true)
                    .Replace(s => s.AutoLogoutTime, 15)
                    .Replace(s => s.PasswordComplexity, 1));

                // The settings are read again from the service, so the stored values are checked
                // rather than the patch.
                var read = await service.GetUserSettingAsync();
                Assert.True(read.Enable);
                Assert.Equal(15, read.AutoLogoutTime);
                Assert.Equal(1, read.PasswordComplexity);
                // The returned change collection must list the settings object among the modified
                // ones.
                Assert.Contains(changes.GetChanges(ChangeType.Modified), c => c.ObjectId == settings.UniqueId);
            }
            finally
            {
                await _projectService.CloseProjectAsync();
            }
        }

        /// <summary>
        /// Creates the project and returns the service for its store. The caller must close the
        /// project.
        /// </summary>
        private async Task<IUserManagementService> CreateProjectAsync()
        {
            await _projectService.CreateProjectAsync(_projectService.GetProjectTemplates("en-US").First());
            return _fixture.Get<IServiceFactory>().GetService<IUserManagementService>(StoreInfo());
        }

        /// <summary>
        /// CurrentProjectId is nullable, and .Value throws when it has no value. This helper is
        /// only usable between CreateProjectAsync and CloseProjectAsync.
        /// </summary>
        private StoreInfo StoreInfo()
        {
            return new StoreInfo { StoreId = _fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
        }

        private IPatch<T> Patch<T>(Guid id) where T : class
        {
            return _fixture.Get<IPatchFactory>().CreatePatch<T>(id);
        }

        /// <summary>
        /// The level is set before the add, so the group is stored with it.
        /// </summary>
        private async Task<UserGroup> AddGroupAsync(IUserManagementService service, string name, int level)
        {
            var group = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<UserGroup>(ObjectType.UserGroup, null, name, StoreInfo());
            group.Level = level;
            await service.AddAsync(group);
            return group;
        }

        /// <summary>
        /// The user is linked to its group only through the group's unique id, which is set before
        /// the add.
        /// </summary>
        private async Task<User> AddUserAsync(IUserManagementService service, UserGroup group, string name, string password)
        {
            var user = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<User>(ObjectType.User, null, name, StoreInfo());
            user.GroupId = group.UniqueId;
            user.Password = password;
            await service.AddAsync(user);
            return user;
        }

        /// <summary>
        /// Returns every validation entry for the object in the current store without filtering by
        /// level. Assert.Empty therefore means no entry at all.
        /// </summary>
        private async Task<ValidationModelCollection> Errors(Guid objectId)
        {
            return await _fixture.Get<IValidationDataProviderService>().GetValidationDataByObjectIdAsync(objectId, StoreInfo());
        }
    }
}
