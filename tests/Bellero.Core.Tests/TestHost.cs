using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Events;
using Bellero.Core.ScreenDesign;
using Bellero.Core.TabManagement;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Prism.Events;

namespace Bellero.Core.Tests
{
    /// <summary>
    /// Domain.Core's container and the UI container as the program's start fills them (the start is not in the tree
    /// yet): Domain.Core's services with the event manager and default value provider factory of Bellero.Core, the
    /// domain provider and its serializer handed to the UI container, and an application context with an editor
    /// open on a project store. Temporary data (undo backups) goes to a folder of the test run.
    /// </summary>
    internal static class TestHost
    {
        public static readonly StoreInfo Store = new StoreInfo { StoreType = StoreType.Project, StoreId = Guid.NewGuid() };

        public static readonly IEventManager EventManager = new EventManagerImpl(new EventAggregator());

        public static readonly RecordingEditor Editor;

        static TestHost()
        {
            var domain = DomainServiceProvider.Instance;
            domain.RegisterServices();
            domain.AddSingleton(EventManager);
            domain.AddSingleton<IDefaultValueProviderFactory, DefaultValueProviderFactory>();
            // The device address definitions come from the driver manager behind its signature check, which these
            // tests leave out (no object here has a device address).
            domain.AddSingleton<IDeviceAddressPropertyDefinitionReader, IDeviceAddressPropertyDefinitionReader>(_ => null);
            ((AppEnvService)domain.GetService<IAppEnvService>()).ApplicationTempDataRootPath =
                Path.Combine(Path.GetTempPath(), "BelleroCoreTests_" + Guid.NewGuid().ToString("N"));

            var ui = UIServiceProvider.Instance;
            ui.RegisterInstance<IDomainServiceProvider>(domain);
            ui.RegisterInstance(domain.GetService<IPropertyObjectSerializer>());
            Editor = DispatchProxy.Create<IEditable, RecordingEditor>() as RecordingEditor;
            ui.RegisterInstance(DispatchProxy.Create<IApplicationContext, EditorContext>());
        }

        public static T Create<T>(ObjectType type, string name, string property, object value) where T : PropertyObject
        {
            var model = DomainServiceProvider.Instance.GetService<IPropertyObjectFactory>().CreatePropertyObject<T>(type, name: name);
            model.UniqueId = Guid.NewGuid();
            model.SetValue(property, value);
            return model;
        }

        /// <summary>
        /// The application context with the editor open (ApplicationContext itself switches editors through the
        /// screen designer's WPF edit manager): the commands read the current editor and its store from it.
        /// </summary>
        public class EditorContext : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                "get_CurrentEditor" => Editor,
                "get_CurrentStoreInfo" => Store,
                _ => throw new NotSupportedException(targetMethod.Name)
            };
        }
    }

    /// <summary>
    /// The open editor: it works on the test store and keeps the selections the commands ask it for.
    /// </summary>
    public class RecordingEditor : DispatchProxy
    {
        public List<ObjectSelectionArg> Selections { get; } = new List<ObjectSelectionArg>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            switch (targetMethod.Name)
            {
                case "get_StoreInfo":
                    return TestHost.Store;
                case nameof(IEditable.SelectObjectsAsync):
                    Selections.Add((ObjectSelectionArg)args[0]);
                    return Task.CompletedTask;
                default:
                    throw new NotSupportedException(targetMethod.Name);
            }
        }
    }

    /// <summary>
    /// The data service of one store (the project's database in the program), holding its objects in memory: gets by
    /// ids or filter, adds (keeping given ids), deletes, and applies patches through Domain.Core's patcher, reporting
    /// the changes as the services do.
    /// </summary>
    public class InMemoryService : DispatchProxy
    {
        public List<PropertyObject> Objects { get; } = new List<PropertyObject>();

        public static T Create<T>(params PropertyObject[] objects) where T : class
        {
            var service = DispatchProxy.Create<T, InMemoryService>();
            ((InMemoryService)(object)service).Objects.AddRange(objects);
            return service;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var implementation = typeof(InMemoryService).GetMethod(targetMethod.Name + "Impl", BindingFlags.NonPublic | BindingFlags.Instance)
                                 ?? throw new NotSupportedException(targetMethod.Name);
            return implementation.MakeGenericMethod(targetMethod.GetGenericArguments()).Invoke(this, args);
        }

        private IAsyncEnumerable<TModel> GetByIdsAsyncImpl<TModel>(ICollection<Guid> ids, GetOptions options, CancellationToken cancellationToken) where TModel : class =>
            Enumerate(Objects.OfType<TModel>().Where(m => ids.Contains(((PropertyObject)(object)m).UniqueId)));

        private IAsyncEnumerable<TModel> GetByFilterAsyncImpl<TModel>(Expression<Func<TModel, bool>> predicate, GetOptions options, CancellationToken cancellationToken) where TModel : class =>
            Enumerate(Objects.OfType<TModel>().Where(predicate?.Compile() ?? (_ => true)));

        private Task<ChangeInfoCollection> AddRangeAsyncImpl<TModel>(IList<TModel> models, AddOperationOptions options, CancellationToken cancellationToken) where TModel : class
        {
            var changes = new ChangeInfoCollection(TestHost.Store);
            foreach (PropertyObject model in models.Cast<PropertyObject>())
            {
                Objects.Add(model);
                changes.Add(ChangeType.Add, model.Type, model.UniqueId, model.Name);
            }

            return Task.FromResult(changes);
        }

        private Task<ChangeInfoCollection> DeleteByIdsAsyncImpl<TModel>(ICollection<Guid> ids, DeleteOperationOption options, CancellationToken cancellationToken) where TModel : class
        {
            var changes = new ChangeInfoCollection(TestHost.Store);
            foreach (var model in Objects.Where(m => ids.Contains(m.UniqueId)).ToList())
            {
                Objects.Remove(model);
                changes.Add(ChangeType.Delete, model.Type, model.UniqueId, model.Name);
            }

            return Task.FromResult(changes);
        }

        private Task<ChangeInfoCollection> ApplyPatchesAsyncImpl<TModel>(ICollection<IPatch<TModel>> patches, CancellationToken cancellationToken) where TModel : class
        {
            var changes = new ChangeInfoCollection(TestHost.Store);
            foreach (var patch in patches)
            {
                var model = Objects.Single(m => m.UniqueId == patch.ObjectId);
                patch.ApplyTo(model);
                changes.Add(ChangeType.Update, model.Type, model.UniqueId, model.Name);
            }

            return Task.FromResult(changes);
        }

        private static async IAsyncEnumerable<TModel> Enumerate<TModel>(IEnumerable<TModel> models)
        {
            await Task.Yield();
            foreach (var model in models.ToList())
            {
                yield return model;
            }
        }
    }
}
