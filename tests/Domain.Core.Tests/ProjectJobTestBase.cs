using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Test helper: each test opens a new project from the first template (as the editor's "new project" does) and
    /// closes it at its end; the project's services come from the service factory on the project's store, models from
    /// the property object factory, as the editor gets them.
    /// </summary>
    public abstract class ProjectJobTestBase : IAsyncLifetime
    {
        protected ProjectJobTestBase(DomainFixture fixture)
        {
            Fixture = fixture;
        }

        protected DomainFixture Fixture { get; }

        protected StoreInfo Store { get; private set; }

        public async Task InitializeAsync()
        {
            var projectService = Fixture.Get<IProjectService>();
            await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
            Store = new StoreInfo { StoreId = Fixture.Get<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
        }

        public Task DisposeAsync() => Fixture.Get<IProjectService>().CloseProjectAsync();

        protected T Service<T>() where T : class => Fixture.Get<IServiceFactory>().GetService<T>(Store);

        protected T Create<T>(ObjectType objectType, string subType, string name) where T : PropertyObject =>
            Fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<T>(objectType, subType, name);

        protected IPatch<T> Patch<T>(Guid id) where T : class => Fixture.Get<IPatchFactory>().CreatePatch<T>(id);

        protected async Task<IList<string>> ErrorsAsync(Guid id) =>
            (await Fixture.Get<IValidationDataProviderService>().GetValidationDataByObjectIdAsync(id, Store))
            .Select(e => e.ErrorMessageKey + "@" + e.PropertyFullName).ToList();

        protected string NewFile(string name) => Path.Combine(Fixture.Folder, Guid.NewGuid().ToString("N") + "_" + name);

        protected static ProgressReporter Reporter() => new ProgressReporter(_ => { });
    }
}
