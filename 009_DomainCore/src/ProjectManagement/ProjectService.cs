/*
 * Manages one project at a time through its whole life. It can create a project from an optional
 * template, open a packaged project file into a fresh temporary working folder, pack that folder
 * back into a file on save, and tear everything down on close. An integer state field is changed
 * with Interlocked calls, so opening needs Closed, saving and closing need Opened, and only one of
 * these operations can run at a time. While a project is open, the service holds its settings, a
 * store identity, theme and color set subscriptions, and an exclusive handle on the project file;
 * MarkProjectClosed releases all of them together. Settings, theme and color set changes are
 * published to the data change tracker, and the create, open and patch paths run validation before
 * reporting success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Common.Compatibility;
using Domain.Core.PackageManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Serialization;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.ProjectManagement
{
    /// <summary>
    /// Per-project state lives in instance fields, so one instance serves at most one open project;
    /// the state guard keeps a second open, save or close from starting while one is running.
    /// </summary>
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// The two accepted package extensions; IsValidFileName picks one by brand, so any other
        /// extension is rejected on both open and save.
        /// </summary>
        private const string ExtensionBlue = ".blu";
        private const string ExtensionZallanex = ".vxdz";
        /// <summary>
        /// Settings file inside the working folder; ReadSettings and SaveSettings both resolve it
        /// through GetProjectSettingsFilePath.
        /// </summary>
        private const string ProjectDatFile = "Project.dat";

        /// <summary>
        /// Object types requested into the shared validation context's cache by
        /// PerformPostLoadForLegacyCompatibilityProject, before bindings and legacy text scripts of
        /// a converted legacy project are migrated.
        /// </summary>
        private static readonly ObjectType[] TypesToCacheForCompatibilityValidation =
        {
            ObjectType.ConfiguredEquipment, ObjectType.Variable, ObjectType.CommonAppParamCategory,
            ObjectType.Driver, ObjectType.DriverGroup, ObjectType.Resolution, ObjectType.Color, ObjectType.Theme,
            ObjectType.Group, ObjectType.Screen, ObjectType.Window, ObjectType.Area, ObjectType.LocalVariable, ObjectType.TimerTag, ObjectType.RuleTag, ObjectType.RenamedObject, ObjectType.RuleTag, ObjectType.VariableTrigger, ObjectType.AppParamTrigger, ObjectType.KeyboardScript, ObjectType.TextScript
        };

        private readonly IDomainServiceProvider _serviceProvider;
        /// <summary>
        /// Subfolder of the application data path that GetProjectTemplates scans for template
        /// packages.
        /// </summary>
        private const string ProjectTemplates = "ProjectTemplates";
        /// <summary>
        /// Base name of the per-locale display name map, completed with a dot and the locale, e.g.
        /// "TemplateLocalizationMap.en-US".
        /// </summary>
        private const string TemplateLocalizationMap = "TemplateLocalizationMap";
        /// <summary>
        /// Written into the working folder only when user-defined limits differ from the defaults;
        /// SaveLimit deletes it otherwise, so it is packed only when needed.
        /// </summary>
        private const string ApplicationLimitSettingsDatFile = "ApplicationLimitSettings.dat";

        /// <summary>
        /// Null whenever no project is open, which makes GetProjectSettings throw;
        /// MarkProjectClosed unhooks its PropertyChanged handler before clearing it.
        /// </summary>
        private ProjectSettings _settings;
        /// <summary>
        /// Holds a ProjectState value as int so Interlocked.CompareExchange and Exchange can act on
        /// it.
        /// </summary>
        private int _projectState = (int)ProjectState.Closed;
        /// <summary>
        /// Color set and theme subscriptions created when a project is created or opened;
        /// DisposeDisposables disposes them and clears the field.
        /// </summary>
        private List<IDisposable> _disposables;
        /// <summary>
        /// Handle opened with FileShare.None on the project file, so no other process can open it
        /// while the project is open; null when unlocked.
        /// </summary>
        private FileStream _fileStream;
        /// <summary>
        /// Store identity of the open project; null when closed, which makes GetStoreInfo and
        /// everything built on it throw.
        /// </summary>
        private StoreInfo _storeInfo;
        private readonly IValidationServiceFactory _validationServiceFactory;
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// The environment service obtained once more through its internal interface in the
        /// constructor; it supplies the build version and store open marking.
        /// </summary>
        private readonly IAppEnvServiceInternal _appEnvServiceInternal;

        /// <summary>
        /// Resolves the validation factory and environment services once; a null provider throws
        /// before anything else is resolved.
        /// </summary>
        public ProjectService(IDomainServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _validationServiceFactory = serviceProvider.GetService<IValidationServiceFactory>();
            _appEnvService = serviceProvider.GetService<IAppEnvService>();
            _appEnvServiceInternal = _appEnvService.Cast<IAppEnvServiceInternal>();
        }

        /// <summary>
        /// Returns the live settings object held in the field, so patches applied to the result
        /// change the open project directly.
        /// </summary>
        public ProjectSettings GetProjectSettings()
        {
            if (_settings == null)
            {
                throw InvalidOperation("Project is not opened.");
            }

            return _settings;
        }

        /// <summary>
        /// Lists template packages with the configured project extension in the top level of the
        /// templates folder, each paired with a display name from the locale's map. A null locale
        /// falls back to en-US. A missing templates folder throws at once, but files are enumerated
        /// lazily when the caller iterates the result.
        /// </summary>
        public IEnumerable<ProjectTemplateInfo> GetProjectTemplates(string locale)
        {
            locale ??= "en-US";
            var templatePath = Path.Combine(_appEnvService.BelleRoDataPath, ProjectTemplates);

            if (!Directory.Exists(templatePath))
            {
                throw new InvalidOperationException("Default project template not found");
            }

            var extension = _appEnvService.ProjectFileExtension;
            var templateLocalizationDict = GetLocalizationInfo(templatePath, locale);

            // Get Project files
            return Directory.EnumerateFiles(templatePath, "*" + extension, SearchOption.TopDirectoryOnly)
                .Where(f => extension.Equals(Path.GetExtension(f), StringComparison.OrdinalIgnoreCase))
                .Select(f => GetProjectTemplateInfo(f, templateLocalizationDict));
        }

        /// <summary>
        /// Loads the key-to-display-name map for exactly this locale; when that file is missing, an
        /// empty map is returned so every template shows its file name instead.
        /// </summary>
        private static IDictionary<string, object> GetLocalizationInfo(string templatePath, string locale)
        {
            var localizationFile = Path.Combine(templatePath, $"{TemplateLocalizationMap}.{locale}");

            if (!File.Exists(localizationFile))
            {
                IDictionary<string, object> resultWhenFileNotFound = new Dictionary<string, object>();
                return resultWhenFileNotFound;
            }

            return Serializer.DeserializeFromFile(localizationFile) as IDictionary<string, object>;
        }

        /// <summary>
        /// The key is the file name without extension: "Basic.blu" gives key "Basic", displayed as
        /// the map's value for "Basic" converted to a string, or as "Basic" itself when the map has
        /// no entry.
        /// </summary>
        private static ProjectTemplateInfo GetProjectTemplateInfo(string templateFilePath, IDictionary<string, object> localizedValues)
        {
            var projectFileKey = Path.GetFileNameWithoutExtension(templateFilePath);

            var projectFileValue = localizedValues.TryGetValue(projectFileKey, out var localizedValue)
                ? Convert.ToString(localizedValue, CultureInfo.CurrentCulture)
                : projectFileKey;

            return new ProjectTemplateInfo(
                projectFileKey,
                projectFileValue,
                templateFilePath);
        }

        /// <summary>
        /// Checks the argument outside the async method so a null patch throws at the call rather
        /// than inside the returned task.
        /// </summary>
        public Task<ChangeInfoCollection> ApplyPatchToProjectSettingAsync(
            IPatch<ProjectSettings> patch, CancellationToken cancellationToken = default)
        {
            _ = patch ?? throw new ArgumentNullException(nameof(patch));

            return ApplyPatchToProjectSettingCoreAsync(patch, cancellationToken);
        }

        /// <summary>
        /// Applies the patch to the live settings, records the patched paths as one Updated change
        /// on the settings object, validates that change against the open store, and publishes it
        /// only after validation completes. Throws when no project is open, through
        /// GetProjectSettings or CreateChanges.
        /// </summary>
        private async Task<ChangeInfoCollection> ApplyPatchToProjectSettingCoreAsync(
            IPatch<ProjectSettings> patch, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var projectSettings = GetProjectSettings();
            var changeCollection = CreateChanges();
            // The operation paths are copied before ApplyTo runs and become the change's property
            // names.
            var propertyNames = new List<string>(patch.Operations.Select(o => o.Path));
            patch.ApplyTo(projectSettings);
            changeCollection.Add(ChangeType.Updated, GetChangeInfo(propertyNames, projectSettings));

            await _validationServiceFactory.CreateValidationService(GetStoreInfo()).ValidateAsync(changeCollection).ConfigureAwait(false);

            PublishChanges(changeCollection);

            return changeCollection;
        }

        /// <summary>
        /// Validates the whole settings object as one Updated change whose only property name is
        /// "Settings"; used after creating a project and does not publish.
        /// </summary>
        private async Task ValidateSettingsAsync()
        {
            var settings = GetProjectSettings();
            var changeCollection = CreateChanges()
                .Add(ChangeType.Updated, GetChangeInfo(new[] { "Settings" }, settings));

            await _validationServiceFactory.CreateValidationService(GetStoreInfo())
                .ValidateAsync(changeCollection)
                .ConfigureAwait(false);
        }

        private void PublishChanges(ChangeInfoCollection changeInfoCollection)
        {
            _serviceProvider.GetService<IDataChangeTracker>().PublishAndTrackChanges(changeInfoCollection);
        }

        /// <summary>
        /// Identifies the change by the settings' UniqueId, so that id has to be assigned before
        /// any settings change is reported; both create and open assign it.
        /// </summary>
        private static ChangeInfo GetChangeInfo(IEnumerable<string> propertiesChanged, ProjectSettings setting)
        {
            var changeInfo = new ChangeInfo(ObjectType.Project, "ProjectSettings", setting.UniqueId,
                "Settings");
            changeInfo.PropertyFullNames.AddRange(propertiesChanged);

            return changeInfo;
        }

        /// <summary>
        /// Creates a new, unsaved project under a fresh id. It optionally unpacks a template,
        /// creates default settings, subscribes to theme and color set events, marks the store
        /// opened, resolves the current target and validates the settings. On any failure it tears
        /// everything down, removes the temp folder and rethrows; the finally block leaves the
        /// state at Opened or Closed.
        /// </summary>
        public async Task CreateProjectAsync(ProjectTemplateInfo projectTemplateInfo,
            CancellationToken cancellationToken = default)
        {
            var eventManager = _serviceProvider.GetService<IEventManager>();
            var packageService = _serviceProvider.GetService<IPackageService>();

            // Atomically moves Closed to Opening; this throws when a project is already open or
            // another open, save or close is running, and it happens before the try, so nothing is
            // cleaned up.
            CheckReEntryAndUpdateState(ProjectState.Opening, ProjectState.Closed);

            string projectWorkingDir = null;
            var state = ProjectState.Closed;

            try
            {
                // clear existing data if any
                DisposeDisposables();

                // create new IDs
                var projectId = Guid.NewGuid();
                // Used only to create the settings object; an equal identity is stored in
                // _storeInfo further down.
                var storeInfo = new StoreInfo { StoreId = projectId, StoreType = StoreType.Project };

                // now unpack the project file to get to the working directory
                // Derive the project temp directory path
                projectWorkingDir = Path.Combine(_appEnvService.ApplicationTempPath, projectId.ToString(), "Project");

                // With a null template, the new project has only the settings created below.
                if (projectTemplateInfo != null)
                {
                    var projectTemplatePath = projectTemplateInfo.ProjectTemplateFilePath;

                    // unpack any files from the package that are whitelisted, and include meta data only if present
                    var unpackOptions = new UnpackOptions
                    {
                        UnpackIfMetadataPresent = true,
                        Filter = WhiteListedFiles.IsWhiteListed,
                    };

                    // Unpacks whitelisted template files into the working folder; the password
                    // hint output is not used.
                    UnPackProject(projectTemplatePath, null, packageService, unpackOptions, projectWorkingDir,
                        out _);
                }

                // Registers only the new id as current; no file path is passed here.
                _appEnvService.SetCurrentProject(projectId);

                // create the settings object for the new project.
                _settings = _serviceProvider.GetService<IPropertyObjectFactory>()
                    .CreatePropertyObject<ProjectSettings>(
                        ObjectType.Project, "ProjectSettings", null, storeInfo);
                // A fresh UniqueId gives settings change infos an identity.
                _settings.UniqueId = Guid.NewGuid();

                // From here on, any settings property change publishes a project-level change
                // through PublishAndTrackChanges.
                _settings.PropertyChanged += OnProjectSettingsChanged;
                _disposables = new List<IDisposable>
                {
                    eventManager.Subscribe<ColorSetChangedEventArgs>(OnColorSetChanged),
                    eventManager.Subscribe<ThemeChangedEventArgs>(OnThemeChanged)
                };

                _storeInfo = new StoreInfo { StoreId = projectId, StoreType = StoreType.Project };

                // Set before the remaining awaits: if they succeed the finally block records
                // Opened, and if one throws the catch resets it to Closed.
                state = ProjectState.Opened;
                _appEnvServiceInternal.MarkStoreAsOpened(_storeInfo);
                // Process-wide static flag that mirrors the open project's script mode;
                // PerformPostLoadOperationsAsync and the legacy script steps read it later.
                ScriptModeConfiguration.IsTextScriptMode = _settings.ScriptMode == ScriptMode.Text;
                // Getting the project's own target sets the process-wide PropertyHelper.CurrentTargetResolution to its
                // resolution, so none is left from another project.
                await _serviceProvider.GetService<IServiceFactory>().GetService<ITargetService>(_storeInfo).GetCurrentTargetAsync().ConfigureAwait(false);

                // validate settings
                await ValidateSettingsAsync().ConfigureAwait(false);
                // Publishes one Updated project change; this requires the current project id set
                // above.
                PublishAndTrackChanges();
            }
            catch
            {
                // Releases the lock, current project, store, settings handler and subscriptions
                // and sets Closed, so a half-created project stays registered nowhere.
                MarkProjectClosed();
                if (projectWorkingDir != null)
                {
                    // Deletes the working folder's parent, the per-id folder under the application
                    // temp path.
                    RemoveTempDirectory(projectWorkingDir);
                }
                state = ProjectState.Closed;
                throw;
            }
            finally
            {
                // Also runs after the catch, where state is Closed, so a failed create always ends
                // in Closed.
                UpdateState(state);
            }
        }

        /// <summary>
        /// Checks arguments before any state change: a null password callback, path or migration
        /// callback throws, and so do a missing file or a wrong extension. These failures throw
        /// rather than becoming an OpenProjectResult.
        /// </summary>
        public Task<OpenProjectResult> OpenProjectAsync(string projectFilePath, PasswordRequestCallback passwordCallback,
            MigrationRequestCallback migrationCallback, ProgressReporter progressReporter, bool isSystemProject = false, CancellationToken cancellationToken = default)
        {
            if (passwordCallback == null)
            {
                throw ArgumentNull(nameof(passwordCallback));
            }

            if (projectFilePath == null)
            {
                throw ArgumentNull(nameof(projectFilePath));
            }

            if (!File.Exists(projectFilePath))
            {
                throw ArgumentInvalid(nameof(projectFilePath), PackageErrors.FileSystemEntryNotFound);
            }

            if (!IsValidFileName(projectFilePath))
            {
                throw NotSupported("Invalid File Name. Unsupported extension.");
            }

            if (migrationCallback == null)
            {
                throw ArgumentNull(nameof(migrationCallback));
            }

            return OpenProjectCoreAsync(projectFilePath, passwordCallback, migrationCallback, progressReporter, cancellationToken, isSystemProject);
        }


        /// <summary>
        /// Opens a package: unpacks it into a fresh per-id temp folder, asking for a password when
        /// it is encrypted, and reads settings. A version mismatch is converted after the migration
        /// callback agrees. Then it locks the file, applies theme and color set, subscribes to
        /// events and runs post-load work. Exceptions inside the try become result codes through
        /// HandleProjectOpenExceptionAsync; a declined prompt or migration returns early without
        /// opening.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask", Justification = "ConfigureAwait(false) is not applied as the code after use the Application Event Manager or Application Settings.")]
        private async Task<OpenProjectResult> OpenProjectCoreAsync(string projectFilePath, PasswordRequestCallback passwordCallback,
            MigrationRequestCallback migrationCallback, ProgressReporter progressReporter, CancellationToken cancellationToken, bool isSystemProject = false)
        {
            var eventManager = _serviceProvider.GetService<IEventManager>();
            var packageService = _serviceProvider.GetService<IPackageService>();

            // Atomically moves Closed to Opening; being outside the try, a state conflict throws
            // from the returned task instead of producing a result.
            CheckReEntryAndUpdateState(ProjectState.Opening, ProjectState.Closed);

            string projectWorkingDir = null;
            var state = ProjectState.Closed;

            try
            {
                // clear existing data if any
                DisposeDisposables();

                // create new IDs
                var projectId = Guid.NewGuid();

                // now unpack the project file to get to the working directory
                // Derive the project temp directory path
                projectWorkingDir = Path.Combine(_appEnvService.ApplicationTempPath, projectId.ToString(), "Project");

                // unpack any files from the package that are whitelisted, and include meta data only if present
                var unpackOptions = new UnpackOptions
                {
                    UnpackIfMetadataPresent = true,
                    Filter = WhiteListedFiles.IsWhiteListed,
                };

                // Reads the package header first so an encrypted package prompts before any unpack
                // attempt; this first prompt carries an empty error message.
                var packageInfo = packageService.GetPackageInfo(projectFilePath, null);
                var passwordHint = packageInfo.PasswordHint;
                if (packageInfo.IsEncrypted)
                {
                    SecureString userPassword = null;
                    // The callback fills the password and may edit the hint by reference;
                    // returning false means the user declined, and opening stops.
                    if (!passwordCallback(ref userPassword, ref passwordHint, string.Empty))
                    {
                        return new OpenProjectResult(ProjectOpenState.PasswordNotGiven);
                    }

                    unpackOptions.Password = userPassword;
                }

                // Retries with new prompts while the password is wrong (see UnPackProject); the
                // out argument replaces passwordHint.
                if (!UnPackProject(projectFilePath, passwordCallback, packageService, unpackOptions, projectWorkingDir,
                        out passwordHint))
                {
                    return new OpenProjectResult(ProjectOpenState.PasswordNotGiven);
                }

                // read the settings
                var settings = await ReadSettings(projectWorkingDir).ConfigureAwait(false);

                // The current id and file path are set before any conversion runs.
                _appEnvService.SetCurrentProject(projectId, projectFilePath);

                // check version
                ProjectConversionResult conversionResult = null;
                if (IsConversionRequired(settings, out var currentVersion, out var projectVersion))
                {
                    // If migration is declined, the partly opened state is released and the method
                    // returns without opening.
                    if (!migrationCallback(projectVersion, currentVersion))
                    {
                        MarkProjectClosed();

                        return new OpenProjectResult(ProjectOpenState.PasswordNotGiven);
                    }

                    // Theme and color set from the unconverted settings are pushed to their
                    // services before conversion runs.
                    ApplySettings(settings);

                    // Resumes on the captured context after conversion, as the attribute on this
                    // method explains.
                    conversionResult = await _serviceProvider.GetService<ICompatibilityService>()
                        .ConvertAsync(projectFilePath, projectWorkingDir, projectVersion, currentVersion, progressReporter).ConfigureAwait(true);

                    // Settings are read again from the working folder after conversion so the
                    // converted values replace those read before.
                    settings = await ReadSettings(projectWorkingDir).ConfigureAwait(false);
                }

                //working copy at temp path is available after conversion (if required in conversion)
                if (!isSystemProject)
                {
                    // System projects stay unlocked; any other project file is held with an
                    // exclusive handle until close or until a save releases it.
                    LockFile(projectFilePath);
                }
                // An empty UniqueId is replaced so settings change infos have a usable identity.
                if (settings.UniqueId == Guid.Empty)
                {
                    settings.UniqueId = Guid.NewGuid();
                }

                // keep settings for the existing project.
                settings.Password = unpackOptions.Password;
                // With the unpack password assigned just above, which SaveProjectAsync later
                // passes to the packer, these settings become the open project's state.
                _settings = settings;

                // A non-empty hint from the package header replaces the hint stored in the
                // settings.
                if (!string.IsNullOrEmpty(packageInfo.PasswordHint))
                {
                    _settings.PasswordHint = packageInfo.PasswordHint;
                }

                ApplySettings(settings);
                ScriptModeConfiguration.IsTextScriptMode = settings.ScriptMode == ScriptMode.Text;

                settings.PropertyChanged += OnProjectSettingsChanged;
                _storeInfo = new StoreInfo { StoreId = projectId, StoreType = StoreType.Project };

                _disposables = new List<IDisposable>
                {
                    eventManager.Subscribe<ColorSetChangedEventArgs>(OnColorSetChanged),
                    eventManager.Subscribe<ThemeChangedEventArgs>(OnThemeChanged)
                };

                // Moves to Opened before post-load work so that a failure there goes through a
                // full CloseProjectAsync, which needs the Opened state.
                state = ProjectState.Opened;
                UpdateState(state);
                _appEnvServiceInternal.MarkStoreAsOpened(_storeInfo);
                // Runs limit loading, target resolution, driver registration, optional script
                // validation and the conversion follow-ups for this store.
                await PerformPostLoadOperationsAsync(conversionResult, cancellationToken).ConfigureAwait(false);

                return new OpenProjectResult(ProjectOpenState.Opened);
            }
            catch (Exception ex)
            {
                // How much is cleaned up depends on how far opening got; the exception becomes a
                // result code instead of propagating.
                var openProjectResult = await HandleProjectOpenExceptionAsync(state, ex, projectWorkingDir, cancellationToken).ConfigureAwait(false);
                // Makes the finally block record Closed, also after a full close has already done
                // so.
                state = ProjectState.Closed;
                return openProjectResult;
            }
            finally
            {
                UpdateState(state);
            }
        }

        /// <summary>
        /// A failure after Opened triggers a full close, which unregisters drivers, closes cached
        /// stores and removes the temp folder. A failure before that only runs MarkProjectClosed
        /// and removes the temp folder. The exception's exact type then picks the result code.
        /// </summary>
        private async Task<OpenProjectResult> HandleProjectOpenExceptionAsync(ProjectState state, Exception ex, string projectWorkingDir, CancellationToken cancellationToken)
        {
            if (state == ProjectState.Opened)
            {
                await CloseProjectAsync(cancellationToken).ConfigureAwait(true);
            }
            else
            {
                MarkProjectClosed();
                if (projectWorkingDir != null)
                {
                    RemoveTempDirectory(projectWorkingDir);
                }
            }

            // do not use switch or 'is'.
            var exceptionType = ex.GetType();

            // Types are compared exactly, so FileNotFoundException, which derives from
            // IOException, falls through to UnknownError instead of FileInUse.
            if (exceptionType == typeof(IOException))
            {
                return new OpenProjectResult(ProjectOpenState.FileInUse);
            }

            if (exceptionType == typeof(UnsupportedSpecificVersionException))
            {
                return new OpenProjectResult(ProjectOpenState.IncompatibleTargetVersion);
            }

            if (exceptionType == typeof(CompatibilityException))
            {
                var openProjectResult = new OpenProjectResult(ProjectOpenState.CorruptedTargetPackage);
                // Always true after the exact type check; the pattern only provides the typed
                // variable.
                if (ex is CompatibilityException compatibilityEx)
                {
                    // A null MessageParams becomes an empty list, so result consumers always get a
                    // list.
                    openProjectResult.ErrorInfo
                        .Add(new OpenProjectResultErrorInfo() { ErrorMessageKey = compatibilityEx.Message, ErrorMessageParams = compatibilityEx.MessageParams ?? new List<object>(0) });
                }
                return openProjectResult;
            }

            return new OpenProjectResult(ProjectOpenState.UnknownError);
        }

        /// <summary>
        /// Tries to unpack; after each failure it re-reads the package header. An encrypted package
        /// asks the callback again with a mismatch message and retries with the new password; an
        /// unencrypted package that fails to unpack throws InvalidFormat. Returns false only when a
        /// prompt is declined, and keeps looping as long as wrong passwords are supplied.
        /// </summary>
        private static bool UnPackProject(string projectFilePath, PasswordRequestCallback passwordCallback,
            IPackageService packageService, UnpackOptions unpackOptions, string projectWorkingDir, out string passwordHint)
        {
            // The hint stays empty unless a failed unpack reads it from the header.
            passwordHint = string.Empty;
            SecureString userPassword = null;

            while (!packageService.Unpack(projectFilePath, projectWorkingDir, unpackOptions))
            {
                var packageInfo = packageService.GetPackageInfo(projectFilePath, null);
                passwordHint = packageInfo.PasswordHint;
                if (packageInfo.IsEncrypted)
                {
                    if (!passwordCallback(ref userPassword, ref passwordHint, "Password Mismatch Error"))
                    {
                        return false;
                    }

                    unpackOptions.Password = userPassword;
                }
                else
                {
                    throw InvalidFormat("Unable to unpack project file.");
                }
            }

            return true;
        }

        /// <summary>
        /// Runs in order: loads user-defined limits from the project temp path, resolves the
        /// target, registers drivers and equipment, and does the optional one-time text script
        /// validation. Converted projects then get the legacy follow-ups when marked legacy, and
        /// the migrations with full validation in every case.
        /// </summary>
        private async Task PerformPostLoadOperationsAsync(ProjectConversionResult conversionResult, CancellationToken cancellationToken)
        {
            ((_serviceProvider.GetService<IApplicationLimits>()) as IApplicationLimitsInternal)?.LoadUserDefinedSettings(
                _appEnvService.ProjectTempPath);
            var storeInfo = GetStoreInfo();
            var serviceFactory = _serviceProvider.GetService<IServiceFactory>();
            // Getting the project's own target sets the process-wide PropertyHelper.CurrentTargetResolution to its
            // resolution, so none is left from another project.
            await serviceFactory.GetService<ITargetService>(storeInfo).GetCurrentTargetAsync().ConfigureAwait(false);

            // Driver registration is skipped when the driver service does not implement the
            // internal interface.
            var driverServiceInternal = serviceFactory.GetService<IDriverService>(storeInfo) as IDriverServiceInternal;
            if (driverServiceInternal != null)
            {
                await driverServiceInternal.RegisterDriverAndEquipmentsAsync(cancellationToken).ConfigureAwait(false);
            }

            // The flag is cleared before validating, so the request is used up even if validation
            // then throws; the cleared value is persisted only by a later save.
            if (ScriptModeConfiguration.IsTextScriptMode &&
                ProjectSettingParameters.GetParameterValueOrDefault(_settings, "ValidateTextScriptsOnLoad", false))
            {
                ProjectSettingParameters.SetParameterValue(_settings, "ValidateTextScriptsOnLoad", false);
                await serviceFactory.GetService<ITextScriptValidator>()
                    .ValidateAllScriptsAsync(storeInfo, cancellationToken).ConfigureAwait(false);
            }

            // Projects that needed no conversion stop here.
            if (conversionResult is null)
            {
                return;
            }

            if (conversionResult.IsLegacyProject)
            {
                await PerformPostLoadForLegacyCompatibilityProject(conversionResult, cancellationToken,
                    storeInfo, serviceFactory).ConfigureAwait(false);
            }

            // Runs for every converted project, legacy or not, after any legacy follow-ups.
            await PerformPostConversionMigrationsAndValidateAsync(conversionResult, storeInfo, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the collection of objects to validate before running the after-load migrations,
        /// then validates it once they have all finished. The shared validation context is disposed
        /// when the method returns.
        /// </summary>
        private async Task PerformPostConversionMigrationsAndValidateAsync(
            ProjectConversionResult conversionResult, StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            using var validationContext =
                _serviceProvider.GetService<IValidationContextFactory>().CreateShared(storeInfo);

            var changesToValidate = await ChangeCollectionBuilder
                .CreateChangeCollectionForValidationAsync(validationContext.Current)
                .ConfigureAwait(false);

            // Validate all objects after core migrations.
            if (conversionResult.AfterLoadMigrationItems != null)
            {
                // Migrations run one at a time in list order; a null list goes straight to
                // validation.
                foreach (var afterLoadMigrationItem in conversionResult.AfterLoadMigrationItems)
                {
                    await afterLoadMigrationItem.PerformAfterLoadMigrationAsync().ConfigureAwait(false);
                }
            }

            var validationOptions = new ValidationOptions(changesToValidate);

            await ValidateProjectAsync(validationOptions, validationContext.Current, cancellationToken)
                .ConfigureAwait(false);
        }

        private async Task ValidateProjectAsync(ValidationOptions options, IValidationContext validationContext, CancellationToken cancellationToken)
        {
            await _validationServiceFactory.CreateValidationService(validationContext)
                .ValidateAsync(options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Follow-up for converted legacy projects. It requests the listed object types into a
        /// shared validation context's cache, then updates binding property states within that
        /// context. Next it applies legacy text script renames and, in text script mode, converts
        /// the listed legacy text scripts to blocks.
        /// </summary>
        private async Task PerformPostLoadForLegacyCompatibilityProject(ProjectConversionResult conversionResult, CancellationToken cancellationToken,
            StoreInfo storeInfo, IServiceFactory serviceFactory)
        {
            using var validationContext = _serviceProvider.GetService<IValidationContextFactory>().CreateShared(storeInfo);

            foreach (var validationCacheType in TypesToCacheForCompatibilityValidation)
            {
                validationContext.Current.Cache.RequestToCache(validationCacheType);
            }

            await UpdateBindingsForCompatibility(conversionResult, validationContext.Current).ConfigureAwait(false);

            var textScriptMigrator = serviceFactory.GetService<ILegacyTextScriptCodeMigrator>();
            // A null rename list and an empty one both skip this step.
            if (conversionResult.AllLegacyTextScriptRenameInfo != null && conversionResult.AllLegacyTextScriptRenameInfo.Any())
            {
                await textScriptMigrator
                    .MigrateLegacyTextScriptCode(conversionResult.AllLegacyTextScriptRenameInfo, storeInfo,
                        cancellationToken).ConfigureAwait(false);
            }

            // The ?. with == true treats a null list like an empty one.
            if (ScriptModeConfiguration.IsTextScriptMode &&
                conversionResult.LegacyTextScriptToBlockConversionInfo?.Any() == true)
            {
                await textScriptMigrator.ConvertTextScriptCodeToBlock(
                    conversionResult.LegacyTextScriptToBlockConversionInfo, storeInfo, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Detaches the list from the field before disposing, so a nested or repeated call sees
        /// null and returns. An exception from one Dispose stops the loop and propagates.
        /// </summary>
        private void DisposeDisposables()
        {
            var disposables = _disposables;

            if (disposables == null)
            {
                return;
            }

            _disposables = null;

            disposables.ForEach(d =>
            {
                d.Dispose();
                return;
            });
        }

        private bool IsConversionRequired(ProjectSettings settings, out Version currentVersion,
            out Version projectVersion)
        {
            // temp solution because application build number are not the same in publish as in domain property.
            var currentVer = Version.Parse(_appEnvServiceInternal?.AppBuildVersion?.ToString() ??
                                           GetConfigValue("BuildVersion"));

            currentVersion = new Version(currentVer.Major,
                currentVer.Minor,
                Math.Max(currentVer.Build, 0),
                Math.Max(currentVer.Revision, 0));

            var projectVer = settings.VersionModified ?? Version.Parse(settings.AppVersion);
            projectVersion = new Version(projectVer.Major,
                projectVer.Minor,
                Math.Max(projectVer.Build, 0),
                Math.Max(projectVer.Revision, 0));

            // Any inequality requires conversion, whether the project is older or newer than the
            // application.
            return projectVersion != currentVersion;
        }

        [ExcludeFromCodeCoverage]
        private void OnColorSetChanged(ColorSetChangedEventArgs e)
        {
            PublishAndTrackChanges();
        }

        [ExcludeFromCodeCoverage]
        private void OnThemeChanged(ThemeChangedEventArgs e)
        {
            PublishAndTrackChanges();
        }

        /// <summary>
        /// Any settings property change publishes a project-level Updated change; the changed
        /// property's name is not passed on.
        /// </summary>
        private void OnProjectSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            PublishAndTrackChanges();
        }

        /// <summary>
        /// Publishes one Updated change for the Project object keyed by the current project id and
        /// described by the file name without extension, or an empty string for an unsaved project.
        /// Throws when no project id is current.
        /// </summary>
        private void PublishAndTrackChanges()
        {
            var dataChange = _serviceProvider.GetService<IDataChangeTracker>();

            if (!_appEnvService.CurrentProjectId.HasValue)
            {
                throw InvalidAppState();
            }

            var changes = CreateChanges();
            var description = _appEnvService.CurrentProjectPath == null ? string.Empty : Path.GetFileNameWithoutExtension(_appEnvService.CurrentProjectPath);
            var c = new ChangeInfo(ObjectType.Project, _appEnvService.CurrentProjectId.Value, description);

            changes.Add(ChangeType.Updated, c);
            dataChange.PublishAndTrackChanges(changes);
        }

        /// <summary>
        /// Pushes the settings' theme and color set number into their services; SaveSettings reads
        /// them back from the same services.
        /// </summary>
        private void ApplySettings(ProjectSettings settings)
        {
            var themeService = _serviceProvider.GetService<IThemeService>();
            var colorSetService = _serviceProvider.GetService<IColorSetService>();

            themeService.CurrentTheme = settings.Theme;
            colorSetService.SelectedColorSetNumber = settings.ColorSet;
        }

        /// <summary>
        /// Each collection is bound to the open store, so this throws through GetStoreInfo when no
        /// project is open.
        /// </summary>
        private ChangeInfoCollection CreateChanges()
        {
            return new ChangeInfoCollection(GetStoreInfo(), null);
        }

        /// <summary>
        /// Deserializes Project.dat from the given folder as a ProjectSettings property object,
        /// passing Project and ProjectSettings as the type and subtype names; a missing file throws
        /// NotSupported.
        /// </summary>
        private async Task<ProjectSettings> ReadSettings(string projectWorkingDir)
        {
            var projectSerializer = _serviceProvider.GetService<IPropertyObjectSerializer>();

            var projectSettingsFile = GetProjectSettingsFilePath(projectWorkingDir);

            if (!File.Exists(projectSettingsFile))
            {
                throw NotSupported("Project Settings file not found.");
            }

            var options = new PropertyObjectDeserializationOptions
            {
                TypeName = nameof(ObjectType.Project),
                SubTypeName = "ProjectSettings"
            };
            return await projectSerializer.DeserializeAsync<ProjectSettings>(projectSettingsFile, options)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the open project to the given path or, when that is null or empty, to the current
        /// path. Requires Opened and moves to Saving. It checks the target and disk space, then
        /// flushes cached stores, settings, limits and resources into the working folder. Finally
        /// it packs only whitelisted files, releasing the project file lock just before packing so
        /// the package can overwrite it.
        /// </summary>
        public async Task SaveProjectAsync(string projectFilePath, bool isSystemProject = false, CancellationToken cancellationToken = default)
        {
            var lockFile = false;

            CheckReEntryAndUpdateState(ProjectState.Saving, ProjectState.Opened);

            try
            {
                var packageService = _serviceProvider.GetService<IPackageService>();

                var projectId = _appEnvService.CurrentProjectId ?? throw InvalidOperation("Project Id is not set in AppEnvService.");
                // True only when a non-empty path differs from the current one, ignoring case,
                // i.e. saving under a new name; this gives the settings a new RuntimeProjectId.
                var updateRuntimeProjectId = projectFilePath?.Length > 0 && !projectFilePath.Equals(
                    _appEnvService.CurrentProjectPath, StringComparison.OrdinalIgnoreCase);

                if (string.IsNullOrEmpty(projectFilePath))
                {
                    projectFilePath = _appEnvService.CurrentProjectPath;
                }

                if (string.IsNullOrEmpty(projectFilePath))
                {
                    throw InvalidOperation("Value for 'projectFilePath' or CurrentProject path is not set.");
                }
                // Makes the path absolute before the temp path and current path checks in
                // ValidateFileSystem.
                projectFilePath = Path.GetFullPath(projectFilePath);

                ValidateFileSystem(projectFilePath);
                await SaveCachedDataAsync(projectId, cancellationToken)
                    .ConfigureAwait(false);

                await SaveSettings(updateRuntimeProjectId).ConfigureAwait(false);

                // Application Limits
                await SaveLimit().ConfigureAwait(false);

                GetResourceProviderInternalService()?.SaveResource(_appEnvService.ProjectTempPath);

                // We are interested in packing only whitelisted files.
                var packOptions = new PackageOptions
                {
                    CreateMetadataAlways = true,
                    Filter = FileFilter(),
                    Password = _settings.Password,
                    PasswordHint = _settings.PasswordHint
                };

                // Once the lock is released, lockFile makes the finally block relock the file for
                // non-system projects even if packing fails; before this point the original lock
                // is still held.
                UnlockFile();
                lockFile = true;
                packageService.CreatePackage(_appEnvService.ProjectTempPath, projectFilePath, packOptions);

                // After saving under a new name, that path becomes current.
                _appEnvService.SetCurrentProject(projectId, projectFilePath);
                // Discards the store's change tracking only after the package is written; a
                // packing failure skips this.
                ClearProjectChanges(projectId);
            }
            finally
            {
                if (lockFile && !isSystemProject)
                {
                    LockFile(projectFilePath);
                }

                // Always returns to Opened, even when saving fails, so the project stays usable.
                UpdateState(ProjectState.Opened);
            }
        }

        [ExcludeFromCodeCoverage] // There is generally no means to test the exceptions, and non-availability of the service
        // has no consequence on the exercise.
        private Task SaveCachedDataAsync(Guid projectId, CancellationToken cancellationToken)
        {
            var cachedStores = _serviceProvider.GetOptionalService<ICachedDataStores>();
            if (cachedStores == null)
            {
                return Task.CompletedTask;
            }

            var storeInfo = new StoreInfo { StoreId = projectId, StoreType = StoreType.Project };

            return cachedStores.GetCachedDataStores()
                .ForEachAsync(store => store.SaveAsync(storeInfo, cancellationToken), false, cancellationToken);
        }

        [ExcludeFromCodeCoverage] // There is generally no means to test the exceptions, and non-availability of the service
        // has no consequence on the exercise.
        private Task CloseCachedDataStoresAsync(Guid projectId, CancellationToken cancellationToken)
        {
            var cachedStores = _serviceProvider.GetOptionalService<ICachedDataStores>();
            if (cachedStores == null)
            {
                return Task.CompletedTask;
            }

            var storeInfo = new StoreInfo { StoreId = projectId, StoreType = StoreType.Project };

            return cachedStores.GetCachedDataStores()
                .ForEachAsync(store => store.CloseAsync(storeInfo), false, cancellationToken);
        }

        /// <summary>
        /// The cast yields null when the provider lacks the internal interface, and the ?. at the
        /// call site then skips saving resources.
        /// </summary>
        private IResourceProviderInternalService GetResourceProviderInternalService()
        {
            return _serviceProvider.GetService<IResourceProviderFactory>()
                .GetProvider(GetStoreInfo()) as IResourceProviderInternalService;
        }

        /// <summary>
        /// Shared guard for store-bound work: everything that needs the open store goes through
        /// here and throws when no project is open.
        /// </summary>
        private StoreInfo GetStoreInfo()
        {
            if (_storeInfo is null)
            {
                throw InvalidOperation("Project is not in opened state.");
            }

            return _storeInfo;
        }

        /// <summary>
        /// Same whitelist that unpacking uses, so a save packs only the kinds of files an open
        /// would unpack.
        /// </summary>
        private static Func<string, bool> FileFilter()
        {
            return WhiteListedFiles.IsWhiteListed;
        }

        /// <summary>
        /// Checks in order: the extension, that the target is not under the application temp path,
        /// that it is not read-only, and that no other process holds it (the current project file
        /// excepted). Last, it checks that the target folder can take as many bytes as the working
        /// folder holds. Each failure throws a ProjectSaveException with its own code.
        /// </summary>
        private void ValidateFileSystem(string projectFilePath)
        {
            // cannot check directory over here, because the directory MIGHT be there, but file might be missing.
            var projectFileDirectory = Path.GetDirectoryName(projectFilePath);

            if (!IsValidFileName(projectFilePath))
            {
                throw new ProjectSaveException(ProjectSaveErrorCode.FileNameInvalid, "Invalid File Name. Unsupported extension.");
            }

            // Disallow writing in to power user temp path
            if (projectFilePath.StartsWith(_appEnvService.ApplicationTempPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ProjectSaveException(ProjectSaveErrorCode.FilePathInvalid);
            }

            // Fail if the output file name is readonly
            if (IsFileReadOnly(projectFilePath))
            {
                throw new ProjectSaveException(ProjectSaveErrorCode.FileReadOnly);
            }

            // Fail if the output file name is there, but other
            // than the current project we have opened
            if (!projectFilePath.Equals(_appEnvService.CurrentProjectPath, StringComparison.OrdinalIgnoreCase) && IsFileInUse(projectFilePath))
            {
                throw new ProjectSaveException(ProjectSaveErrorCode.FileInUse);
            }

            var projectTempFilePath = _appEnvService.ProjectTempPath;
            // Total size of all files in the working folder, used as the amount of space to test
            // for.
            var size = GetDirectorySize(projectTempFilePath);
            CheckDirectoryStatus(projectFileDirectory, size);
        }

        /// <summary>
        /// Opens the existing file for read and write; any exception, access denied included,
        /// counts as in use, and a missing file counts as not in use.
        /// </summary>
        private static bool IsFileInUse(string projectFilePath)
        {
            try
            {
                if (!File.Exists(projectFilePath))
                {
                    return false; // File doesn't exist, so not "in use"
                }

                using var fs = File.Open(projectFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                return false; // No "in use" occurred, either file is closed or it is opened by the current process.
            }
            catch (Exception) // File is locked by another process or access denied
            {
                return true;
            }
        }

        [ExcludeFromCodeCoverage]
        private static long GetDirectorySize(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return 0;
                }

                var dirInfo = new DirectoryInfo(path);
                return dirInfo.EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        [ExcludeFromCodeCoverage] // We can't guarantee a disk full status, so we can't test this API
        public static void CheckDirectoryStatus(string directory, long size)
        {
            // The "N" format gives 32 hex digits without dashes, so every probe name is new.
            var tempFilePath = Path.Combine(directory, "temp_" + Guid.NewGuid().ToString("N"));

            try
            {
                using (var fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
                {
                    fs.SetLength(size); //Attempt to allocate disk space
                }

                File.Delete(tempFilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ProjectSaveException(ProjectSaveErrorCode.FolderReadOnly, ex);
            }
            catch (IOException ex)
            {
                var errorCode = IsDiskFull(ex) ? ProjectSaveErrorCode.DiskFull : ProjectSaveErrorCode.FolderReadOnly;

                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

                throw new ProjectSaveException(errorCode, ex);
            }
        }

        [ExcludeFromCodeCoverage] // We can't guarantee a disk full status, so we can't test this API
        private static bool IsDiskFull(Exception ex)
        {
            int hResult = ex.HResult;
            // Specific to Windows: Checking for HRESULT codes
            return hResult == unchecked((int)0x80070070) ||    // ERROR_DISK_FULL
                   hResult == unchecked((int)0x80070027);      // ERROR_HANDLE_DISK_FULL
        }

        /// <summary>
        /// False for an empty path or a missing file, so a new target passes the read-only check.
        /// </summary>
        private static bool IsFileReadOnly(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath) &&
                 new FileInfo(filePath).IsReadOnly;
        }

        /// <summary>
        /// Writes the user-defined limits, with default values emitted, when any limit differs from
        /// its default, when ExternalVariableBehavior is set, or when CheckNumberOfGraphicObjects
        /// is cleared. Otherwise it deletes an existing limits file so the package carries none. No
        /// user-defined limits means nothing is written.
        /// </summary>
        private async Task SaveLimit()
        {
            var applicationLimits = _serviceProvider.GetService<IApplicationLimits>();
            var serializer = _serviceProvider.GetService<IPropertyObjectSerializer>();

            var applicationLimitFile = Path.Combine(_appEnvService.ProjectTempPath, ApplicationLimitSettingsDatFile);

            if (applicationLimits?.UserDefinedLimits is not null && (IsLocalVariableLimitChanged(applicationLimits) || IsLanguagesLimitChanged(applicationLimits) ||
                IsVariablesAndRangeAreChanged(applicationLimits) || applicationLimits.UserDefinedLimits.ExternalVariableBehavior || !applicationLimits.UserDefinedLimits.CheckNumberOfGraphicObjects))
            {
                //If there any changed inApplication Limit against default, then save to ApplicationLimitSettings.dat file
                await serializer.SerializeAsync(applicationLimitFile, applicationLimits.UserDefinedLimits,
                            new PropertyObjectSerializationOptions { ExcludeTypeName = true, EmitDefaultValue = true }).ConfigureAwait(false);
            }
            else if (File.Exists(applicationLimitFile))
            {
                //If no ApplicationLimiSettings.dat need to be included in project file.If already persist, then delete the file.
                File.Delete(applicationLimitFile);
            }
        }

        /// <summary>
        /// True when the language table count or language item count differs from its default.
        /// </summary>
        internal static bool IsLanguagesLimitChanged(IApplicationLimits applicationLimits)
        {
            return applicationLimits.UserDefinedLimits.LanguageTables != applicationLimits.DefaultLimits.LanguageTables ||
                   applicationLimits.UserDefinedLimits.LanguageItems != applicationLimits.DefaultLimits.LanguageItems;
        }

        /// <summary>
        /// True when the variable count or range converter limit differs from its default.
        /// </summary>
        internal static bool IsVariablesAndRangeAreChanged(IApplicationLimits applicationLimits)
        {
            return applicationLimits.UserDefinedLimits.Variables != applicationLimits.DefaultLimits.Variables ||
                   applicationLimits.UserDefinedLimits.RangeConverter != applicationLimits.DefaultLimits.RangeConverter;
        }

        /// <summary>
        /// True when any of the three local variable limits (per project, per screen, loading)
        /// differs from its default.
        /// </summary>
        internal static bool IsLocalVariableLimitChanged(IApplicationLimits applicationLimits)
        {
            return applicationLimits.UserDefinedLimits.LocalVariablesInProject != applicationLimits.DefaultLimits.LocalVariablesInProject ||
                   applicationLimits.UserDefinedLimits.LocalVariablesPerScreen != applicationLimits.DefaultLimits.LocalVariablesPerScreen ||
                   applicationLimits.UserDefinedLimits.LocalVariablesLoading != applicationLimits.DefaultLimits.LocalVariablesLoading;
        }

        /// <summary>
        /// Stamps the settings with the three-part product version, the brand, and the modification
        /// version and time. It also records the current theme and color set and, on first save,
        /// the creation version and time. The settings are then serialized into Project.dat in the
        /// working folder without type names.
        /// </summary>
        private async Task SaveSettings(bool updateRuntimeProjectId)
        {
            var themeService = _serviceProvider.GetService<IThemeService>();
            var colorSetService = _serviceProvider.GetService<IColorSetService>();
            var projectSerializer = _serviceProvider.GetService<IPropertyObjectSerializer>();

            //update status info
            _settings.AppVersion = ProductVersion();
            _settings.Brand = _appEnvService.Brand ?? GetConfigValue("BrandName");

            // temp solution because application build number are not the same in publish as in domain property.
            var currentVersion = Version.Parse(_appEnvServiceInternal?.AppBuildVersion?.ToString() ??
                                            GetConfigValue("BuildVersion"));
            // VersionCreated and CreatedDateTime are written only once, on the first save that
            // finds VersionCreated unset.
            if (_settings.VersionCreated == null)
            {
                _settings.VersionCreated = currentVersion;
                _settings.CreatedDateTime = DateTime.UtcNow;
            }

            // VersionModified keeps the full four-part build version while AppVersion keeps three;
            // IsConversionRequired prefers VersionModified on the next open.
            _settings.VersionModified = currentVersion;
            _settings.ModifiedDateTime = DateTime.UtcNow;
            _settings.Theme = themeService.CurrentTheme;
            _settings.ColorSet = colorSetService.SelectedColorSetNumber;

            if (updateRuntimeProjectId)
            {
                // A new RuntimeProjectId is issued only when saving under a different path.
                _settings.RuntimeProjectId = Guid.NewGuid();
            }

            var projectSettingsFile = GetProjectSettingsFilePath(_appEnvService.ProjectTempPath);
            await projectSerializer.SerializeAsync(projectSettingsFile, _settings,
                new PropertyObjectSerializationOptions { ExcludeTypeName = true }) // Suppress Type information in serialization
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns at once when already Closed; otherwise requires Opened and throws for Opening,
        /// Saving or Closing. It unregisters drivers, marks the store closed, closes cached stores,
        /// resets project resource providers, deletes the temp folder, discards all change tracking
        /// and clears the store's limits. MarkProjectClosed in the finally block runs even if one
        /// of these steps throws.
        /// </summary>
        public async Task CloseProjectAsync(CancellationToken cancellationToken = default)
        {
            if(_projectState == (int)ProjectState.Closed)
            {
                return;
            }

            var applicationLimit = _serviceProvider.GetService<IApplicationLimits>();

            CheckReEntryAndUpdateState(ProjectState.Closing, ProjectState.Opened);

            try
            {
                if (!_appEnvService.CurrentProjectId.HasValue)
                {
                    throw InvalidOperation("Project Id is not set in AppEnvService.");
                }

                var driverServiceInternal = _serviceProvider.GetService<IServiceFactory>().GetService<IDriverService>(_storeInfo) as IDriverServiceInternal;
                if (driverServiceInternal != null)
                {
                    await driverServiceInternal.UnRegisterDriverAndEquipmentsAsync(cancellationToken).ConfigureAwait(false);
                }

                _appEnvService.MarkStoreAsClosed(_storeInfo);
                // The temp path is read before the cached stores close and providers reset.
                var dir = _appEnvService.ProjectTempPath;

                await CloseCachedDataStoresAsync(_appEnvService.CurrentProjectId.Value, cancellationToken).ConfigureAwait(false);
                ResetProviders();
                // Deletes the per-id parent folder, not only the working folder.
                RemoveTempDirectory(dir);
                ClearAllChanges(_appEnvService.CurrentProjectId.Value);
                applicationLimit.UpdateLimit(null, _storeInfo);
            }
            finally
            {
                MarkProjectClosed();
            }
        }

        /// <summary>
        /// Resets providers for the project store type; no store id is set on the identity passed.
        /// </summary>
        private void ResetProviders()
        {
            _serviceProvider.GetService<IResourceProviderFactory>().ResetProviders(new StoreInfo{StoreType = StoreType.Project}, false);
        }

        /// <summary>
        /// Teardown shared by failed opens, declined migration and close. It releases the file
        /// lock, clears the current project, marks the store closed when one was set, unhooks and
        /// clears settings, disposes subscriptions and sets Closed. It leaves temp folders, drivers
        /// and cached stores alone.
        /// </summary>
        private void MarkProjectClosed()
        {
            UnlockFile();

            _appEnvService.SetCurrentProject(null);
            if (_storeInfo is not null)
            {
                _appEnvService.MarkStoreAsClosed(_storeInfo);
            }

            _storeInfo = null;

            if (_settings != null)
            {
                _settings.PropertyChanged -= OnProjectSettingsChanged;
                _settings = null;
            }

            DisposeDisposables();
            UpdateState(ProjectState.Closed);
        }

        /// <summary>
        /// The expected extension depends on the brand from the environment service or the
        /// "BrandName" app setting: one brand value selects .vxdz, and any other, null included,
        /// selects .blu. Case is ignored, so "Plant.BLU" passes for .blu.
        /// </summary>
        private bool IsValidFileName(string projectFilePath)
        {
            var extension = _appEnvService?.Brand ?? GetConfigValue("BrandName");
            var tempExtension = extension == "Zallanex" ? ExtensionZallanex : ExtensionBlue;

            return tempExtension.Equals(Path.GetExtension(projectFilePath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Holds the file open with FileShare.None until UnlockFile; an empty path or a missing
        /// file is ignored.
        /// </summary>
        public void LockFile(string projectFile)
        {
            if (!string.IsNullOrEmpty(projectFile) && File.Exists(projectFile))
            {
                _fileStream = new FileStream(projectFile, FileMode.Open, FileAccess.Read, FileShare.None);
            }
        }

        /// <summary>
        /// Disposing and then nulling the handle makes later calls do nothing.
        /// </summary>
        public void UnlockFile()
        {
            _fileStream?.Dispose();
            _fileStream = null;
        }

        /// <summary>
        /// Discards all tracking for the project store at close; ClearProjectChanges below discards
        /// only the store's change tracking after a save.
        /// </summary>
        private void ClearAllChanges(Guid projectId)
        {
            _serviceProvider.GetService<IDataChangeTracker>().DiscardAllTracking(new StoreInfo {StoreId = projectId, StoreType = StoreType.Project});
        }

        private void ClearProjectChanges(Guid projectId)
        {
            _serviceProvider.GetService<IDataChangeTracker>().DiscardStoreChangeTracking(new StoreInfo { StoreId = projectId, StoreType = StoreType.Project });
        }

        private static string GetProjectSettingsFilePath(string projectWorkingDir)
        {
            return Path.Combine(projectWorkingDir, ProjectDatFile);
        }
        private string ProductVersion()
        {
            var productVersion = _appEnvServiceInternal.AppBuildVersion?.ToString() ??
                                 GetConfigValue("BuildVersion");
            var version = productVersion.Split('.').Take(3);

            return string.Join(".", version);
        }

        /// <summary>
        /// Reads appSettings; the indexer returns null for an absent key.
        /// </summary>
        private static string GetConfigValue(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }
 
        /// <summary>
        /// Takes the working folder path and deletes its parent, the folder named by the project
        /// id, together with everything in it; errors are ignored.
        /// </summary>
        private static void RemoveTempDirectory(string projectWorkingDir)
        {
            try
            {
                // Going one level up to remove the GUID directory
                var dir = Path.GetDirectoryName(projectWorkingDir);
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true); // In recursive mode, all other temporary files also will be removed after project is closed.
                }
            }
            catch
            {
                // The file clean-up will happen on next run. There is no possibility to forcefully delete a file.
            }
        }

        #region project state

        /// <summary>
        /// Guarded transitions are Closed to Opening, Opened to Saving and Opened to Closing,
        /// checked by CheckReEntryAndUpdateState; UpdateState records outcomes without checking.
        /// </summary>
        private enum ProjectState
        {
            Closed,
            Opening,
            Opened,
            Saving,
            Closing
        }

        /// <summary>
        /// Atomically stores newState only when the current value equals the expected one;
        /// otherwise nothing changes and the exception names the state found, e.g. saving while
        /// Closed throws "Project is in 'Closed' state."
        /// </summary>
        private void CheckReEntryAndUpdateState(ProjectState newState, ProjectState currentStateExpected)
        {
            var p = (ProjectState)Interlocked.CompareExchange(ref _projectState, (int)newState, (int)currentStateExpected);
            if (p != currentStateExpected)
            {
                throw ProjectStateException(p);
            }
        }

        /// <summary>
        /// Unconditional atomic set, used to record the outcome after a guarded transition.
        /// </summary>
        private void UpdateState(ProjectState newState)
        {
            Interlocked.Exchange(ref _projectState, (int)newState);
        }

        /// <summary>
        /// Returns rather than throws the exception; callers throw it themselves.
        /// </summary>
        public static Exception InvalidAppState()
        {
            return InvalidOperation("Project Id is not set in AppEnvService.");
        }

        private static Exception ProjectStateException(ProjectState state)
        {
            return InvalidOperation($"Project is in '{state}' state.");
        }

        #endregion

        /// <summary>
        /// Does nothing when the conversion found no bindings; Bindings has to be non-null for the
        /// Any call. States are updated only when the binding service implements the internal
        /// interface.
        /// </summary>
        private async Task UpdateBindingsForCompatibility(ProjectConversionResult conversionResult, IValidationContext validationContext)
        {
            if (conversionResult.Bindings.Any())
            {
                var bindingService = _serviceProvider.GetService<IBindingServiceFactory>().CreateBindingService(validationContext.StoreInfo) as IBindingServiceInternal;

                if (bindingService != null)
                {
                    // Update PropertyState for all source and destination properties of all existing bindings accoring to the constraints.
                    await bindingService.UpdateBindingPropertyStatusForCompatibilityAsync(conversionResult.Bindings, validationContext)
                        .ConfigureAwait(false);
                }
            }
        }
    }
}
