using System;
using System.IO;
using Bellero.Start;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using IOManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Domain.Core.Tests
{
    /// <summary>
    /// Domain.Core's container as the program's start fills it (HostServices.Register, the method App.Main calls),
    /// once per test run: the container is a process-wide singleton, so every test class of this project joins the
    /// "Domain" collection. The driver manager begins behind its library's signature check, which refuses the
    /// IOManager stand-in: it is built over the stand-in directly, before any property object reads the device
    /// address definitions through it. Screens, contents and the graphic objects on them read their default values from
    /// the program's scripts, and their global defaults end with a default size read through a WPF type (BRASANO.Core's
    /// object settings, which holds a PresentationCore type) that the test host can't load: the property definition
    /// store is built with TestHostDefaultValueProviderFactory, which hands every type to the program's factory and its
    /// providers and leaves out only that size. Files the tests write go to Folder, a folder of this test run.
    /// </summary>
    public sealed class DomainFixture : IDisposable
    {
        public DomainFixture()
        {
            Services = HostServices.Register();
            Services.AddSingleton<IDriverManagerInterface, DriverManagerInterface>(
                provider => new DriverManagerInterface((IAppEnvService)provider.GetService(typeof(IAppEnvService)), new CommunicationInterface()));
            Services.AddSingleton<IPropertyDefinitionStore, PropertyDefinitionStore>(
                provider => new PropertyDefinitionStore((IAppEnvService)provider.GetService(typeof(IAppEnvService)),
                    (ITypeDefinitionStore)provider.GetService(typeof(ITypeDefinitionStore)),
                    new TestHostDefaultValueProviderFactory((IDefaultValueProviderFactory)provider.GetService(typeof(IDefaultValueProviderFactory))),
                    Services));
            // The program's localization provider looks its texts up through a WPF type as well (see
            // TestHostLocalizationProvider).
            Services.AddSingleton<ILocalizationProvider, TestHostLocalizationProvider>();
            // And the legacy text-script migrator sends its renames to the editor's web view (see
            // TestHostLegacyTextScriptCodeMigrator).
            Services.AddSingleton<ILegacyTextScriptCodeMigrator, TestHostLegacyTextScriptCodeMigrator>();
            Folder = Path.Combine(Path.GetTempPath(), "DomainCoreTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public IDomainServiceProvider Services { get; }

        public string Folder { get; }

        public T Get<T>() => Services.GetService<T>();

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition(Name)]
    public sealed class DomainCollection : ICollectionFixture<DomainFixture>
    {
        public const string Name = "Domain";
    }
}
