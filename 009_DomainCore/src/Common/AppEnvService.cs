/*
 * Works out the per-user and per-install folder layout from app settings and the install
 * directory, and tracks the open project and the open stores. The constructor reads BrandName
 * first, because the brand picks the data folder under the user temp directory and, through
 * IsPelteTro, the project file extension. Store state is a thread-safe set keyed by store id and
 * type, kept apart from the single current project that SetCurrentProject switches. RunTimePath
 * and GetTempLocation are rebuilt from config and disk on each call.
 */
using Bellero.Shared;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Domain.Core.Common
{
    public class AppEnvService : IAppEnvService, IAppEnvServiceInternal
    {
        private const string Blue = "Blue";
        private const string EOTE = "EOTE";
        /// <summary>
        /// ACO has the same value as Temp, so ACOTempPath and ApplicationTempPath resolve to the
        /// same folder.
        /// </summary>
        internal const string ACO = "Temp";
        internal const string Temp = nameof(Temp);
        internal const string TempData = nameof(TempData);
        internal const string TempFolderName = nameof(TempFolderName);

        internal const string VendorName = "VendorName";
        internal const string AppName = "AppName";
        internal const string BuildVersion = "BuildVersion";
        internal const string BrandName = "BrandName";

        private const string PropertyDefinitions = "PropertyDefinitions";
        private const string BelleroData = "BelleroData";
        private const string BuildFolder = "Build";
        internal const string ProjectFolder = "Project";
        private const string ExtensionBlue = ".blu";
        private const string ExtensionZallanex = ".vxdz";
        private const string PelteTro = "Peltetro";

        private const string RuntimePathConfigFileName = "RuntimePathConfig.config";
        private const string RuntimePath = nameof(RuntimePath);
        private const string DisplayAppVersion = nameof(DisplayAppVersion);
        private const string Imagine = "Imagine";

        /// <summary>
        /// Path.GetFullPath resolves this against the process's current directory, not against
        /// ApplicationDirectoryPath.
        /// </summary>
        private const string RunTimeRelativePath = "..\\..\\..\\Runtime\\";

        private string _brand;
        /// <summary>
        /// Used as a set: only whether a key is present matters, and the bool value is never read.
        /// A store is identified by its id and type together, so one Guid with two StoreTypes
        /// counts as two stores.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid storeId, StoreType storeType), bool> _storesState = new ConcurrentDictionary<(Guid storeId, StoreType storeType), bool>();

        public string ApplicationData { get; set; }
        /// <summary>
        /// The initializer runs before the constructor body, so the BelleroData and
        /// PropertyDefinitions paths built there sit under the app base directory.
        /// </summary>
        public string ApplicationDirectoryPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        public string ApplicationTempPath { get; set; }
        public string ACOTempPath { get; set; }
        public string PropertyDefinitionPath { get; set; }
        public string BelleRoDataPath { get; set; }
        public Guid? CurrentProjectId { get; private set; }
        public string ProjectTempPath { get; private set; }
        public string CurrentProjectPath { get; private set; }
        /// <summary>
        /// Recomputed on every read, so each access checks for RuntimePathConfig.config and parses
        /// it again.
        /// </summary>
        public string RunTimePath => GetRunTimePath();
        public string CurrentBuildFilesPath { get; private set; }
        /// <summary>
        /// A null brand compares unequal here, so a missing BrandName setting gets the non-Peltetro
        /// folder and the ".vxdz" extension.
        /// </summary>
        public bool IsPelteTro => string.Equals(_brand, PelteTro, StringComparison.OrdinalIgnoreCase);
        public string ProjectFileExtension => IsPelteTro ? ExtensionBlue : ExtensionZallanex;
        public string ApplicationTempDataRootPath { get; set; }
        public string ProjectCacheRootPath { get; set; }

        public bool IsStoreOpened(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return _storesState.ContainsKey((storeInfo.StoreId, storeInfo.StoreType));
        }

        public void MarkStoreAsClosed(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // Removing a store that was never marked open does nothing.
            _storesState.TryRemove((storeInfo.StoreId, storeInfo.StoreType), out _);
        }

        public void MarkStoreAsOpened(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // TryAdd ignores a duplicate, so marking an already-open store again changes nothing
            // and does not throw.
            _storesState.TryAdd((storeInfo.StoreId, storeInfo.StoreType), true);
        }

        public Version AppBuildVersion { get; set; }

        public string Brand
        {
            get => _brand;
            set => _brand = value;
        }

        public AppEnvService()
        {
            // Must run before ApplicationData is built, because IsPelteTro reads _brand to choose
            // between the Blue and EOTE folders.
            _brand = ConfigurationManager.AppSettings[BrandName];
            // Path.Combine throws ArgumentNullException if the BuildVersion setting is missing, so
            // that setting is required. Example: brand Peltetro, no UserTempDirectory and
            // BuildVersion 3.1 give LocalApplicationData\Blue\3.1.
            ApplicationData = Path.Combine(GetUserTempDirectory(), IsPelteTro ? Blue : EOTE, ConfigurationManager.AppSettings[BuildVersion]);
            ApplicationTempPath = Path.Combine(ApplicationData, Temp);
            ApplicationTempDataRootPath = Path.Combine(ApplicationData, TempData);
            ACOTempPath = Path.Combine(ApplicationData, ACO);
            BelleRoDataPath = Path.Combine(ApplicationDirectoryPath, BelleroData);
            PropertyDefinitionPath = Path.Combine(ApplicationDirectoryPath, PropertyDefinitions);
            // Computed only once here. GetTempLocation calls GetProjectCacheRootPath again instead
            // of reading this property, so assigning the property does not move those locations.
            ProjectCacheRootPath = GetProjectCacheRootPath();
        }

        private static string GetUserTempDirectory()
        {
            var userDirectoryFromConfig = ConfigurationManager.AppSettings["UserTempDirectory"];
            // A missing or empty UserTempDirectory setting falls back to the user's local
            // application data folder.
            return string.IsNullOrEmpty(userDirectoryFromConfig) ?
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) :
                userDirectoryFromConfig;
        }

        private string GetRunTimePath()
        {
            string runTimePath = string.Empty;
            var runTimeLocationFile = Path.Combine(ApplicationDirectoryPath, RuntimePathConfigFileName);
            if (File.Exists(runTimeLocationFile))
            {
                // With XmlResolver set to null, the loader fetches no external DTDs or entities
                // that the file references.
                var xml = new XmlDocument { XmlResolver = null };
                xml.Load(runTimeLocationFile);
                var root = xml.DocumentElement;
                if (root == null)
                {
                    return GetRootPath(runTimePath);
                }
                var paths = root.SelectSingleNode(RuntimePath);
                // The RuntimePath element's text is used as written. If the element is absent, the
                // default relative Runtime folder is used instead.
                runTimePath = paths != null ? paths.InnerText : GetRootPath(RunTimeRelativePath);
            }
            else
            {
                runTimePath = GetRootPath(RunTimeRelativePath);
            }
            // A relative path read from the config is resolved against the process's current
            // directory.
            return GetRootPath(runTimePath);
        }

        private static string GetRootPath(string path) =>
            Path.GetFullPath(path);

        public string GetTempLocation(string projectGuid)
        {
            // Path.Combine throws if Brand is null, so this needs a BrandName setting or an
            // assigned Brand. Example: TempFolderName X, brand B, DisplayAppVersion "2 5" and
            // project g give <user temp>\X\Temp\B\Imagine25\g.
            return Path.Combine(GetProjectCacheRootPath(), _brand, GetImagineLocationWithDisplayAppVersion(), projectGuid);
        }

        private static string GetImagineLocationWithDisplayAppVersion()
        {
            // Spaces are removed so the version label forms a single folder name. A missing
            // setting leaves just Imagine.
            return $"{Imagine}{ConfigurationManager.AppSettings[DisplayAppVersion] ?? string.Empty}".Replace(" ", string.Empty);
        }

        public static string GetProjectCacheRootPath()
        {
            var tempFolderName = ConfigurationManager.AppSettings[TempFolderName] ?? string.Empty;

            // When TempFolderName is unset, Path.Combine skips the empty segment and gives <user
            // temp>\Temp\. The result always ends with a directory separator.
            return Path.Combine(GetUserTempDirectory(), tempFolderName, Temp) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// An explicit interface implementation, so it is reachable only through an IAppEnvService
        /// reference. Passing the same id only updates the path. Passing a different id while a
        /// project is open throws. Passing null clears every project path.
        /// </summary>
        void IAppEnvService.SetCurrentProject(Guid? projectId, string projectPath)
        {
            if (projectId.HasValue && projectId == CurrentProjectId)
            {
                CurrentProjectPath = projectPath;
                return;
            }

            // Reached only when the ids differ, so switching projects requires passing null first.
            if (projectId.HasValue && CurrentProjectId.HasValue)
            {
                throw new InvalidOperationException("Store is already opened, close the store and try");
            }

            if (!projectId.HasValue)
            {
                CurrentProjectId = null;
                CurrentProjectPath = null;
                ProjectTempPath = null;
                CurrentBuildFilesPath = null;
            }
            else
            {
                CurrentProjectId = projectId;
                // Example: ApplicationTempPath T and id g give T\g\Project and T\g\Build. Only the
                // Project folder is created here.
                var appInstanceTempPath = Path.Combine(ApplicationTempPath, projectId.Value.ToString());
                ProjectTempPath = Path.Combine(appInstanceTempPath, ProjectFolder);
                CurrentBuildFilesPath = Path.Combine(appInstanceTempPath, BuildFolder);
                CurrentProjectPath = projectPath;
                if (!string.IsNullOrEmpty(ProjectTempPath))
                {
                    Directory.CreateDirectory(ProjectTempPath);
                }
            }
        }
    }
}
