using System;
using System.IO;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;

namespace SymbolSharing.SymbolSharingModule.Tests
{
    /// <summary>
    /// Domain.Core's container as the program sets it up, with what the host would bring: the
    /// settings AppEnvService reads (TestData/App.config), the property definitions of a variable
    /// type (TestData/PropertyDefinitions), and an event manager and a default value provider factory
    /// that the reader's services hold but never call here. The device address definitions come
    /// from the driver manager behind its signature check, which these tests leave out (no reader:
    /// variable types have no device address). The symbol reader is registered as the start
    /// registers it.
    /// </summary>
    internal static class DomainCoreSetup
    {
        private static readonly string TestData = Path.Combine(AppContext.BaseDirectory, "TestData");

        static DomainCoreSetup()
        {
            // Read by the first ConfigurationManager access in the process.
            AppContext.SetData("APP_CONFIG_FILE", Path.Combine(TestData, "App.config"));
            DomainServiceProvider provider = DomainServiceProvider.Instance;
            provider.RegisterServices();
            provider.AddSingleton<IDefaultValueProviderFactory, NoDefaultValueProviders>();
            provider.AddSingleton<IEventManager, NoEvents>();
            provider.AddSingleton<IDeviceAddressPropertyDefinitionReader, IDeviceAddressPropertyDefinitionReader>(_ => null);
            provider.AddTransient<ISymbolDataReader, SymbolDataReader>();
            var appEnvService = (AppEnvService)provider.GetService<IAppEnvService>();
            appEnvService.PropertyDefinitionPath = Path.Combine(TestData, "PropertyDefinitions");
            appEnvService.BelleRoDataPath = Path.Combine(TestData, "BelleroData");
            // No driver definitions: the property definitions also read the drivers' folder.
            Directory.CreateDirectory(Path.Combine(appEnvService.BelleRoDataPath, "IOManager", "Drivers"));
        }

        /// <summary>
        /// The symbol reader as VariableImporter gets it from the container.
        /// </summary>
        public static SymbolDataReader GetReader() => (SymbolDataReader)DomainServiceProvider.Instance.GetService<ISymbolDataReader>();

        private sealed class NoDefaultValueProviders : IDefaultValueProviderFactory
        {
            public IDefaultValueProvider GetDefaultValueProvider(ObjectType objectType) => throw new NotSupportedException(objectType.ToString());
        }

        private sealed class NoEvents : IEventManager
        {
            public IDisposable Subscribe<TPayload>(Action<TPayload> subscriber) where TPayload : class, IEventPayload => throw new NotSupportedException();
            public void Publish<TPayload>(TPayload payload) where TPayload : class, IEventPayload => throw new NotSupportedException();
            public void Unsubscribe<TPayload>(Action<TPayload> subscriber) where TPayload : class, IEventPayload => throw new NotSupportedException();
        }
    }
}
