using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.TextScriptAgent.Common;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;
using Domain.Core.Scripting;
using Domain.Core.Tests;
using Domain.Core.TextScripting;
using Xunit;

namespace TextScriptAgent.Tests
{
    /// <summary>
    /// The text-script agent's tests share the domain as the program's start fills it (DomainFixture over
    /// HostServices.Register): it is a process-wide container, so they run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class AgentCollection : ICollectionFixture<DomainFixture>
    {
        public const string Name = "TextScriptAgent";
    }

    /// <summary>
    /// What the agent is handed in the program, over a project the test creates from the first project template, whose
    /// global script the editor works on (a screen can't be added here: the screens' default values are read through
    /// the WPF brush and font types of 013's ScreenDefaultValueProvider): the domain's services, the UI container with the variable action the agent resolves, and the
    /// service client factory. The program's ServiceClientFactory (013) wraps each service in a proxy that first asks
    /// the WPF application for its dispatcher, which can't load here, so the tests hand the agent the same lookup (the
    /// store's service from Domain.Core's service factory, else the container's) without the proxy.
    /// </summary>
    public abstract class AgentTestBase : IAsyncLifetime
    {
        protected AgentTestBase(DomainFixture fixture)
        {
            Domain = fixture.Services;
            Services = new ServiceClients(Domain);
            Ui = new UIServiceProvider();
            Ui.RegisterInstance<IDomainServiceProvider>(Domain);
            Ui.RegisterInstance<IServiceClientFactory>(Services);
            Ui.RegisterSingleton<IVariableAddAction, VariableAddAction>();
        }

        protected IDomainServiceProvider Domain { get; }

        protected IServiceClientFactory Services { get; }

        protected IUIServiceProvider Ui { get; }

        protected StoreInfo Store { get; private set; }

        /// <summary>
        /// The script's id: the global script's.
        /// </summary>
        protected Guid ScreenId { get; private set; }

        protected Context ScreenContext => new Context { StoreInfo = Store, ScreenId = ScreenId };

        public async Task InitializeAsync()
        {
            var projectService = Domain.GetService<IProjectService>();
            await projectService.CreateProjectAsync(projectService.GetProjectTemplates("en-US").First());
            Store = new StoreInfo { StoreId = Domain.GetService<IAppEnvService>().CurrentProjectId.Value, StoreType = StoreType.Project };
            ScreenId = ScriptBlockHelper.GlobalScriptId;
        }

        public Task DisposeAsync() => Domain.GetService<IProjectService>().CloseProjectAsync();

        /// <summary>
        /// A message as the editor page sends it: the envelope with its payload, as JSON.
        /// </summary>
        protected static string PageMessage(string messageType, Context context, object payload) =>
            Bellero.Shared.Serialization.Serializer.Serialize(new TextScriptMessage { MessageType = messageType, Id = Guid.NewGuid(), Context = context, Payload = payload });

        private sealed class ServiceClients : IServiceClientFactory
        {
            private readonly IDomainServiceProvider _domain;

            public ServiceClients(IDomainServiceProvider domain) => _domain = domain;

            public T GetInstance<T>() where T : class => GetInstance<T>(null, null);

            public T GetInstance<T>(StoreInfo storeInfo) where T : class => GetInstance<T>(storeInfo, null);

            public T GetInstance<T>(StoreInfo storeInfo, Guid screenId) where T : class => GetInstance<T>(storeInfo, (Guid?)screenId);

            public T CreateInstance<T>(params object[] args) where T : class => _domain.CreateInstance<T>(args);

            public Task WaitForAllRunningTasks() => Task.CompletedTask;

            private T GetInstance<T>(StoreInfo storeInfo, Guid? screenId) where T : class =>
                _domain.GetService<IServiceFactory>().GetService<T>(storeInfo, screenId) ?? _domain.GetService<T>();
        }
    }

    /// <summary>
    /// The script function the editor page hands the "dotnet" host object with a request: the agent's interop
    /// communication manager calls it (its default member, as IDispatch calls a script function) with each answer.
    /// </summary>
    [System.Reflection.DefaultMember(nameof(Call))]
    public sealed class PageCallback
    {
        public List<string> Messages { get; } = new List<string>();

        public void Call(string message) => Messages.Add(message);
    }
}
