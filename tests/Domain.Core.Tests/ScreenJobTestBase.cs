/*
 * Gives derived test classes shortcuts to the container's services for the open project's store,
 * plus helpers that add a screen, patch one screen property, flatten validation errors to strings,
 * list navigation root names and make unique file paths. xUnit calls InitializeAsync before each
 * test and DisposeAsync after it. Every helper that touches the store must therefore run between
 * those two calls, while a project is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Test helper for the screen, script, validation and cross-reference jobs: each test opens a new project from the
    /// first template (as the editor's "new project" does) and closes it at its end; the services come from the
    /// container, the project's store is the one the services depend on.
    /// </summary>
    public abstract class ScreenJobTestBase : IAsyncLifetime
    {
        protected ScreenJobTestBase(DomainFixture fixture)
        {
            Fixture = fixture;
        }

        protected DomainFixture Fixture { get; }

        /// <summary>
        /// This is read again on each access, so it follows whichever project InitializeAsync
        /// opened for the current test.
        /// </summary>
        protected StoreInfo Store => Fixture.Get<IServiceDependencies>().ProjectStoreInfo;

        protected IScreenDesignService Screens => Fixture.Get<IScreenDesignService>();

        protected IPropertyObjectFactory Factory => Fixture.Get<IPropertyObjectFactory>();

        public async Task InitializeAsync()
        {
            var projectService = Fixture.Get<IProjectService>();
            await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
        }

        public Task DisposeAsync() => Fixture.Get<IProjectService>().CloseProjectAsync();

        /// <summary>
        /// Services come from the service factory for this store, not straight from the container.
        /// </summary>
        protected T Service<T>() where T : class => Fixture.Get<IServiceFactory>().GetService<T>(Store);

        /// <summary>
        /// The add call returns a collection. Single throws unless exactly one object came back,
        /// and that object's unique id is returned.
        /// </summary>
        protected async Task<Guid> AddScreenAsync(int id, Guid? parentId = null, bool isContent = false) =>
            (await Screens.AddScreenOrContentAsync(new ScreenAddOptions(isContent, LayoutType.Canvas, id) { ParentId = parentId })).Single().UniqueId;

        /// <summary>
        /// Builds one patch for the screen that replaces the named property, then applies it
        /// through the screen design service. The changes the service reports are returned.
        /// </summary>
        protected Task<ChangeInfoCollection> SetScreenValueAsync(Guid screenId, string propertyName, object value)
        {
            var patch = Fixture.Get<IPatchFactory>().CreatePatch<PropertyObject>(screenId);
            patch.Replace(propertyName, value);
            return Screens.ApplyPatchesAsync(new[] { patch }, ObjectType.Screen, screenId);
        }

        /// <summary>
        /// Keeps only entries whose level is above None. Each one becomes
        /// ObjectType/PropertyFullName/ErrorMessageKey/level, with the level as its number, so
        /// tests can compare errors as plain strings.
        /// </summary>
        protected async Task<IList<string>> ErrorsAsync(Guid id) =>
            (await Fixture.Get<IValidationDataProviderService>().GetValidationDataByObjectIdAsync(id, Store))
            .Where(e => (int)e.ErrorLevel > (int)ErrorLevel.None)
            .Select(e => e.ObjectType + "/" + e.PropertyFullName + "/" + e.ErrorMessageKey + "/" + (int)e.ErrorLevel).ToList();

        protected IList<string> RootNames(NavigationRootFolderType root) =>
            Screens.GetRootChildren(root).Select(c => c.Name).ToList();

        /// <summary>
        /// A GUID in the N format (32 hex digits, no dashes) prefixes the name, so paths made by
        /// different tests in the shared folder don't collide.
        /// </summary>
        protected string NewPath(string name) => Path.Combine(Fixture.Folder, Guid.NewGuid().ToString("N") + "_" + name);
    }
}
