using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Bellero.Core;
using Bellero.Core.Events;
using Bellero.Core.ImportReaderWriter;
using Bellero.Core.Localization;
using Bellero.Core.ScreenDesign;
using Bellero.ScriptServices;
using Bellero.Shared.Interfaces;
using Bellero.UI.Shared.Download;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.DownloadManagement;
using Domain.Core.Helpers;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Prism.Events;
using SymbolSharing.SymbolSharingModule;
using TransferManagerInterface;

namespace Bellero.Start
{
    /// <summary>
    /// Fills Domain.Core's container: its own services, then the host services it resolves from the other parts
    /// (events, CSV and database files, colour sets, localization, default values, images, the symbol reader, the
    /// transfer manager, boot data). App calls it first; it touches no WPF type, so the tests call it too.
    /// </summary>
    public static class HostServices
    {
        /// <summary>
        /// The app settings naming the transfer manager's folders: the build tools (a folder per target OS; the
        /// program's folder when empty), the generation folder (the application's temporary folder when empty) and
        /// its temporary folder (its own default when empty). A relative path is taken from the program's folder.
        /// </summary>
        public const string TransferBuildToolsPathSetting = "TransferBuildToolsPath";
        public const string TransferGenerationPathSetting = "TransferGenerationPath";
        public const string TransferTempPathSetting = "TransferTempPath";

        /// <summary>
        /// The Prism event aggregator behind the domain's event manager; the UI container hands out the same one.
        /// </summary>
        public static IEventAggregator EventAggregator { get; } = new EventAggregator();

        public static IDomainServiceProvider Register()
        {
            var domain = DomainServiceProvider.Instance;
            domain.RegisterServices();

            domain.AddSingleton<IEventManager>(new EventManagerImpl(EventAggregator));
            domain.AddTransient<ICsvWriter, CsvWriter>();
            domain.AddSingleton<ICsvReaderFactory, CsvReaderFactory>();
            domain.AddSingleton<IDbWriterFactory, SqliteDbWriterFactory>();
            domain.AddSingleton<IDbReaderFactory, SqliteDbReaderFactory>();
            domain.AddSingleton<IDbCryptoService, DbCryptoService>();
            domain.AddSingleton<IScriptProvider>(ScriptProvider.Instance);
            domain.AddSingleton<IColorSetService, ColorSetService>();
            domain.AddSingleton<ILocalizationProvider, ILocalizationProvider>(_ => (ILocalizationProvider)LocalizationTextProvider.Default);
            domain.AddSingleton<IDefaultValueProviderFactory, DefaultValueProviderFactory>();
            domain.AddSingleton<IImageConverter, ImageConverter>();
            domain.AddSingleton<IImageValidator, ImageValidator>();
            domain.AddSingleton<ICommonData, CommonData>();
            domain.AddSingleton<IApplicationLanguageState, ApplicationLanguageState>();
            domain.AddTransient<ISymbolDataReader, SymbolDataReader>();
            domain.AddSingleton<ITransferManager, ITransferManager>(CreateTransferManager);
            return domain;
        }

        private static ITransferManager CreateTransferManager(IServiceProvider provider)
        {
            var appEnvService = (IAppEnvService)provider.GetService(typeof(IAppEnvService));
            var folders = new List<string>
            {
                GetPathSetting(TransferBuildToolsPathSetting) ?? AppDomain.CurrentDomain.BaseDirectory,
                GetPathSetting(TransferGenerationPathSetting) ?? appEnvService.ApplicationTempPath
            };
            var tempPath = GetPathSetting(TransferTempPathSetting);
            if (tempPath != null)
            {
                folders.Add(tempPath);
            }

            var transferManager = new TransferManager();
            transferManager.Initialize(folders);
            return transferManager;
        }

        private static string GetPathSetting(string name)
        {
            var path = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(path) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
