/*
 * Validates a project's screen designs against target and application limits, and lists which
 * design objects the validation covers. GetObjectInfoToValidateAsync walks the screen and content
 * folder trees. It emits a change entry for the screens folder, for each screen, and for each
 * picture-display or file-manager object. ValidateAsync reads the current target once to pick an
 * image-resolution limit and to decide whether web browser objects draw a warning. It then checks
 * every screen for object count, embedded-content count and summed image area against the target's
 * limit table. Finally it counts non-array local variables per screen and content and for the
 * whole project, appending every finding to one shared list.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.VariableManagement;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UniqueObjectInfoBase = Domain.Core.Common.UniqueObjectInfoBase;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Service validator for screen design; the inherited ValidationContext supplies the service
    /// factory and store info that every method here uses to reach design, target and variable
    /// services.
    /// </summary>
    internal class ScreenServiceValidator : BaseServiceValidator
    {
        /// <summary>
        /// Keys looked up in the target's limits dictionary by GetValidationModel; a key absent
        /// from that dictionary skips its check.
        /// </summary>
        private const string NumberOfObjectsPerPage = "NumberOfObjectsPerPage";
        private const string NumberOfPopups = "NumberOfPopups";
        /// <summary>
        /// Property names read from graphic objects, state entries and property collections to
        /// decide whether an image is shown and which resource it uses.
        /// </summary>
        private const string ShowImageProperty = "ShowImage";
        private const string ImagePathProperty = "ImagePath";

        /// <summary>
        /// Model strings matched exactly and case-sensitively by List.Contains in ValidateAsync; a
        /// match makes every WebBrowser object on a screen draw a warning.
        /// </summary>
        private static readonly
            List<string> ModelNames = new List<string> { "HMIDT542+HMIG3U", "HMIDT551+HMIG3U", "HMIDT651+HMIG3U",
            "HMIDT351+HMIG3U", "HMIDT642+HMIG3U", "HMIDT643+HMIG3U", "HMIDT732+HMIG3U", "HMIDT752+HMIG3U",
            "HMIDT952+HMIG3U", "SP5400WAD+SP5B10", "SP5500WAD+SP5B10", "SP5600WAD+SP5B10",
            "SP5500TPD+SP5B10", "SP5600TPD+SP5B10", "SP5660TPD+SP5B10", "SP5700TPD+SP5B10",
            "SP5700WCD+SP5B10", "SP5800WCD+SP5B10", "SP5490WAD**+SP5B90**", "SP5690WAD**+SP5B90**",
            "SP5790WAD**+SP5B90**", "HMIDT35X**+HMIG3X**" , "HMIDT65X**+HMIG3X**" , "HMIDT75X**+HMIG3X**"};

        /// <summary>
        /// Resolved once in the constructor; GetLimits resolves its own target service from the
        /// factory rather than using _targetService.
        /// </summary>
        private readonly IApplicationLimits _applicationLimits;
        private readonly IImageValidator _imageValidator;
        private readonly IResourceProviderService _resourceProviderService;
        private readonly ITargetService _targetService;
        private readonly ITargetLimits _targetLimits;

        public ScreenServiceValidator(IValidationContext validationContext)
            : base(validationContext)
        {
            _imageValidator = validationContext.ServiceFactory.GetService<IImageValidator>();
            var resourceProviderFactory =
                ValidationContext.ServiceFactory.GetService<IResourceProviderFactory>();
            // The provider is obtained for the context's store info and later turns each collected
            // image resource into a path for GetImageResolution.
            _resourceProviderService = resourceProviderFactory.GetProvider(validationContext.StoreInfo);
            _applicationLimits = ValidationContext.ServiceFactory.GetService<IApplicationLimits>();
            _targetLimits = ValidationContext.ServiceFactory.GetService<ITargetLimits>();
            _targetService = ValidationContext.ServiceFactory.GetService<ITargetService>();
        }

        public override async Task<ICollection<ChangeInfoCollection>> GetObjectInfoToValidateAsync(CancellationToken cancellationToken = default)
        {
            var screenDesignService =
                ValidationContext.ServiceFactory.GetService<IScreenDesignService>(ValidationContext.StoreInfo);
            var hierarchyInfo = await screenDesignService.GetScreenDesignHierarchyInfoAsync(cancellationToken).ConfigureAwait(false);
            var changeInfoCollections = new List<ChangeInfoCollection>();
            var screenFolder = await screenDesignService.GetScreensFolderAsync().ConfigureAwait(false);
            // The screens folder entry comes first, is built without a screen id, and uses its own
            // UniqueId as the parent id.
            var changeInfoCollection = new ChangeInfoCollection(ValidationContext.StoreInfo){
                { ChangeType.Add, new ChangeInfo(ObjectType.ScreensFolder, null, screenFolder.UniqueId, screenFolder.Name, screenFolder.UniqueId)}
            };
            changeInfoCollections.Add(changeInfoCollection);

            // The selector gives null for non-folder nodes, so only folder children are descended;
            // the query runs when Concat is enumerated below.
            var screenIds = hierarchyInfo
                .ScreensFolderInfo
                .Children
                .EnumerateHierarchy(c => (c as ScreenFolderInfo)?.Children).OfType<ScreenInfo>()
                .Select(x => x.UniqueId);

            var contentIds = hierarchyInfo
                .ContentsFolderInfo
                .Children
                .EnumerateHierarchy(c => (c as ContentFolderInfo)?.Children).OfType<ContentInfo>()
                .Select(x => x.UniqueId);

            // Content ids are also loaded through GetScreenAsync; they add no screen entry unless
            // their Type is Screen, but their picture-display and file-manager objects are still
            // listed.
            await screenIds.Concat(contentIds)
                .ForEachAsync(async screenId =>
                {
                    var screen = await screenDesignService.GetScreenAsync(screenId, cancellationToken).ConfigureAwait(false);
                    if (screen.Type == ObjectType.Screen)
                    {
                        var screenchangeInfoCollection = new ChangeInfoCollection(ValidationContext.StoreInfo, screenId){
                            { ChangeType.Add, new ChangeInfo(ObjectType.Screen, null, screen.UniqueId, screen.Name, screen.UniqueId)}
                        };
                        changeInfoCollections.Add(screenchangeInfoCollection);
                    }

                    // Walks every nested object of the screen or content; non-graphic property
                    // objects and system graphic objects are ignored.
                    foreach (var propertyObject in screen.Children.EnumerateHierarchy(g => g.Children))
                    {
                        if ((propertyObject as GraphicObject) is not null && !((GraphicObject)propertyObject).IsSystem)
                        {
                            if (propertyObject.SubType is "PictureDisplay" or "FileManager")
                            {
                                // Each such object gets its own collection keyed by the owning
                                // screen id, with the screen's UniqueId as parent.
                                var propertyObjectchangeInfoCollection =
                                    new ChangeInfoCollection(ValidationContext.StoreInfo, screenId){
                                        { ChangeType.Add, new ChangeInfo(ObjectType.GraphicObject,propertyObject.SubType, propertyObject.UniqueId, propertyObject.Name, screen.UniqueId)}
                                    };
                                changeInfoCollections.Add(propertyObjectchangeInfoCollection);
                            }

                        }
                    }
                }, false, cancellationToken).ConfigureAwait(false);

            return changeInfoCollections;
        }

        /// <summary>
        /// Requests count validation for the Content, Screen and Reference object types with no
        /// further filters; the list is built synchronously.
        /// </summary>
        public override Task<ICollection<CountValidationInfo>> GetInfoForCountValidationAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult((ICollection<CountValidationInfo>)new List<CountValidationInfo>
            {
                new(ObjectType.Content, null, null),
                new(ObjectType.Screen, null, null),
                new(ObjectType.Reference, null, null)
            });
        }

        public override async Task<ICollection<ValidationModel>> ValidateAsync(CancellationToken cancellationToken = default)
        {
            var errors = new List<ValidationModel>();

            // The target is read once here; its device type picks the image limit and, together
            // with the model, the web browser rule.
            var target = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);

            var targetDeviceType = target.TargetDeviceInfo?.TargetType;
            // Only an exact, case-sensitive device type of "iPC" selects the Windows limit; any
            // other value, including a missing TargetDeviceInfo, selects the Linux limit.
            int maxImageResolution = targetDeviceType == "iPC" ?
                _applicationLimits.WindowsImageLimit : _applicationLimits.LinuxImageLimit;
            // These four comparisons ignore case; a null device type matches none of them, because
            // string.Equals returns false for null against a non-null string.
            var outcomBrowserAvailable = string.Equals(targetDeviceType, "Kanpai", StringComparison.OrdinalIgnoreCase)
                || string.Equals(targetDeviceType, "AURORA", StringComparison.OrdinalIgnoreCase)
                || string.Equals(targetDeviceType, "AURORA22", StringComparison.OrdinalIgnoreCase)
                || string.Equals(targetDeviceType, "PUPPY", StringComparison.OrdinalIgnoreCase);
            var selectedModel = target.TargetDeviceInfo?.Model ?? string.Empty;
            // True when either the device type matched or the model is listed; the flag only adds
            // warnings, never errors.
            var webBrowserNotSupported = outcomBrowserAvailable || ModelNames.Contains(selectedModel);

            var screenDesignService =
                ValidationContext.ServiceFactory.GetService<IScreenDesignService>(ValidationContext.StoreInfo);

            // The helper fills errors in place and returns nothing.
            await GetScreenObjectValidation(screenDesignService, errors, maxImageResolution, webBrowserNotSupported, cancellationToken).ConfigureAwait(false);

            return errors;
        }

        private async Task GetScreenObjectValidation(IScreenDesignService screenDesignService, List<ValidationModel> errors,
            int maxImageResolution, bool webBrowserNotSupported, CancellationToken cancellationToken)
        {
            // The hierarchy is fetched again here rather than shared with
            // GetObjectInfoToValidateAsync.
            var hierarchyInfo = await screenDesignService.GetScreenDesignHierarchyInfoAsync(cancellationToken).ConfigureAwait(false);

            // Maps each content's Id to its UniqueId; ToDictionary throws ArgumentException if two
            // contents share an Id, and only the UniqueId values are used below.
            var contentIdMapping = hierarchyInfo
                .ContentsFolderInfo
                .Children
                .EnumerateHierarchy(c => (c as ContentFolderInfo)?.Children).OfType<ContentInfo>()
                .ToDictionary(x => x.Id, x => x.UniqueId);

            // Materialized with ToList because the ids are enumerated twice, once for the
            // per-screen checks and once for local variable counts.
            var allScreenIds = hierarchyInfo
                .ScreensFolderInfo
                .Children
                .EnumerateHierarchy(c => (c as ScreenFolderInfo)?.Children).OfType<ScreenInfo>()
                .Select(x => x.UniqueId)
                .ToList();

            // Object, popup and image checks run on screens only, not on contents.
            await ValidateScreensAsync(screenDesignService, errors, maxImageResolution, webBrowserNotSupported, allScreenIds, cancellationToken)
                .ConfigureAwait(false);

            // Local variable results cover screens followed by contents and are appended after all
            // per-screen errors as AddRangeAsync drains the async stream.
            var validationResultsViaAsyncEnumerable = ValidateLocalVariableCountAsync(allScreenIds.Concat(contentIdMapping.Values),
                screenDesignService, cancellationToken);
            await errors.AddRangeAsync(validationResultsViaAsyncEnumerable).ConfigureAwait(false);
        }

        /// <summary>
        /// Yields one result per id, information when within the limit and an error when over, then
        /// one project-wide result; the project total is only known after the loop, so it comes
        /// last.
        /// </summary>
        private async IAsyncEnumerable<ValidationModel> ValidateLocalVariableCountAsync(IEnumerable<Guid> allScreenAndContentIds,
            IScreenDesignService screenDesignService, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            int totalLvCountInProject = 0;

            // The per-screen limit falls back to the default limits when no user-defined limits
            // exist; the project limit below uses a different fallback.
            int maxLvLimitCount = (_applicationLimits.UserDefinedLimits ?? _applicationLimits.DefaultLimits).LocalVariablesPerScreen;

            foreach (Guid screenId in allScreenAndContentIds)
            {
                int lvCount = await GetLocalVariableCountPerScreenAndContent(screenId, cancellationToken).ConfigureAwait(false);
                totalLvCountInProject += lvCount;

                UniqueObjectInfoBase screenInfo = screenDesignService.GetNavigationObject(screenId);
                // Only a count strictly greater than the limit fails: with a limit of 100, 100
                // variables pass as information and 101 is a validation error.
                ErrorLevel errorLevel = lvCount > maxLvLimitCount ? ErrorLevel.ValidationError : ErrorLevel.PassAsInformation;
                yield return GetValidationModelForPerScreenLimit(screenInfo, maxLvLimitCount, errorLevel);
            }

            // Example: three screens holding 40, 30 and 50 variables total 120, which fails a
            // project limit of 100 even though each screen passes a per-screen limit of 100.
            int maxLvCountInProject = CalculateLvLimitInAProject();
            ErrorLevel projectLimitErrorLevel = totalLvCountInProject > maxLvCountInProject ? ErrorLevel.ValidationError : ErrorLevel.PassAsInformation;
            yield return new ValidationModel()
            {
                ObjectType = ObjectType.ValidationProject,
                UniqueId = Guid.NewGuid(),
                IsInlineValidation = false,
                ErrorMessageKey = "ERROR_MESSAGE_VALIDATE_MAXCOUNT_LOCALVARIABLES_INPROJECT",
                ErrorLevel = projectLimitErrorLevel,
                Metadata = new Dictionary<string, object>
                {
                    ["Parameters"] = maxLvCountInProject
                }
            };
        }

        /// <summary>
        /// Builds a per-screen local variable result tied to the screen through ParentIds;
        /// Parameters carries the limit for the message, not the actual count.
        /// </summary>
        private static ValidationModel GetValidationModelForPerScreenLimit(UniqueObjectInfoBase screenInfo,
            int maxLvLimitCount, ErrorLevel errorLevel) => new()
            {
                ObjectType = ObjectType.ValidationProject,
                UniqueId = Guid.NewGuid(),
                IsInlineValidation = false,
                ErrorMessageKey = "MSG_LOCAL_VAR_LIMIT_EXCEEDED_MESSAGE",
                ErrorLevel = errorLevel,
                Metadata = new Dictionary<string, object>
                {
                    ["Parameters"] = maxLvLimitCount
                },
                ParentIds = new[]
                {
                    screenInfo.UniqueId
                }
            };

        /// <summary>
        /// Gets a local variable service scoped to one screen or content id and counts only
        /// variables whose IsArray is false, so arrays do not use up the limit.
        /// </summary>
        private async Task<int> GetLocalVariableCountPerScreenAndContent(Guid screenId, CancellationToken cancellationToken)
        {
            var localVariableService = ValidationContext.ServiceFactory.GetService<ILocalVariableService>(ValidationContext.StoreInfo, screenId);

            if (localVariableService == null)
            {
                throw new InvalidOperationException("localVariableService cannot be null"); //論理的に到達しない分岐
            }

            return await localVariableService.GetCountAsync<LocalVariable>(r => !r.IsArray, cancellationToken).ConfigureAwait(false);
        }

        private async Task ValidateScreensAsync(IScreenDesignService screenDesignService, List<ValidationModel> errors,
         int maxImageResolution, bool webBrowserNotSupported, IEnumerable<Guid> screenIds, CancellationToken cancellationToken)
        {
            await screenIds.ForEachAsync(async screenId =>
            {
                var screen = await screenDesignService.GetScreenAsync(screenId, cancellationToken).ConfigureAwait(false);

                // The returned list is the same one passed in, so it is discarded; WebBrowser
                // warnings were already added to it.
                var (screenObjectCount, contentCount, resolution, _) =
                    await GetScreenObjectCountAsync(screen, errors, webBrowserNotSupported).ConfigureAwait(false);

                // Each check yields null when its limit key is absent or the count is within the
                // limit, so only breaches are added.
                var screenObjectError = await GetValidationModel(NumberOfObjectsPerPage,
                    "ERRORS_MAX_SCREENOBJECTS", screenObjectCount, ErrorLevel.ValidationError, screen, screenId).ConfigureAwait(false);
                if (screenObjectError != null)
                    errors.Add(screenObjectError);

                var contentError = await GetValidationModel(NumberOfPopups,
                    "ERRORS_MAX_CONTENTS", contentCount, ErrorLevel.ValidationError, screen, screenId).ConfigureAwait(false);
                if (contentError != null)
                    errors.Add(contentError);

                // Image area is compared directly with the limit chosen in ValidateAsync, not
                // looked up in the target's limit table.
                var resolutionError = GetValidationModel(resolution, maxImageResolution,
                    "ERROR_SCREEN_IMAGERESOLUTION", ErrorLevel.ValidationError, screen, screenId);
                if (resolutionError != null)
                    errors.Add(resolutionError);
            }, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the user-defined project value if present, otherwise the target's minimum; unlike
        /// the per-screen limit it never consults DefaultLimits.
        /// </summary>
        private int CalculateLvLimitInAProject() => _applicationLimits.UserDefinedLimits?.LocalVariablesInProject
                    ?? _targetLimits.LocalVariablesInProjectMin;

        /// <summary>
        /// Walks every nested object once, counting non-system graphic objects and embedded content
        /// displays, collecting the image resources shown, and adding WebBrowser warnings; it
        /// completes synchronously and wraps the result in a Task.
        /// </summary>
        private Task<(int screenObjectCount, int contentCount, int resolution, List<ValidationModel> errors)>
            GetScreenObjectCountAsync(PropertyObject screenModel, List<ValidationModel> errors, bool webBrowserNotSupported)
        {
            // Starts at -1, so the root layout object every screen is created with (see
            // ScreenDesignFactory) is not counted against NumberOfObjectsPerPage.
            var screenObjectCount = -1;
            // Number of content-display objects, checked against the NumberOfPopups limit.
            var contentCount = 0;
            // A set, so an image used by several objects or states is measured once, as judged by
            // ResourceValue's equality.
            var resourceValues = new HashSet<ResourceValue>();
            foreach (var propertyObject in screenModel.Children.EnumerateHierarchy(g => g.Children))
            {
                if (propertyObject is not GraphicObject graphicObject || graphicObject.IsSystem)
                {
                    continue;
                }

                // Incremented before the switch, so content displays and image-bearing objects
                // also count toward the object limit.
                screenObjectCount++;
                switch (propertyObject.SubType)
                {
                    case "SlideContentDisplay":
                    case "ContentDisplay":
                        contentCount++;
                        break;
                    // Each two-state control contributes the image of a state only when that state
                    // shows an image; GetResourceValue returns null otherwise.
                    case "CheckBox" or "Lamp" or "ToggleSwitch":
                        AddResource("Off");
                        AddResource("On");
                        break;
                    case "N-StateLamp":
                        AddStatesToResourceValue(propertyObject, resourceValues);
                        break;
                    case "RadioButton":
                        AddResource("Unselect");
                        AddResource("Select");
                        break;
                    case "Switch":
                        AddResource("Press");
                        AddResource("Release");
                        break;
                    case "WebBrowser":
                        AddWebBrowserNotSupportedError(screenModel, errors, webBrowserNotSupported, propertyObject);
                        break;
                }
                // Runs for every counted object after any state images, so one object can
                // contribute both state images and its own ImagePath.
                AddImageAndImagePathProperty(propertyObject, resourceValues);

                // Local function capturing the current propertyObject and the shared set.
                void AddResource(string propertyName)
                {
                    var resourceValue = GetResourceValue(propertyObject, propertyName);
                    if (resourceValue != null)
                        resourceValues.Add(resourceValue);
                }
            }

            // Sums the product of the first two numbers GetImageResolution returns for each image;
            // for example, images of 800 by 480 and 100 by 100 give 384000 plus 10000, which is
            // 394000.
            var resolution = resourceValues
                .Select(value => _resourceProviderService.GetResourcePath(value))
                .Select(resourcePath => _imageValidator.GetImageResolution(resourcePath))
                .Sum(dimension => dimension[0] * dimension[1]);

            return Task.FromResult((screenObjectCount, contentCount, resolution, errors));
        }

        /// <summary>
        /// Image and CheckBox objects always contribute their ImagePath, CheckBox then stopping;
        /// other objects contribute only when ShowImage is true, and a missing or non-resource
        /// ImagePath contributes nothing.
        /// </summary>
        private static void AddImageAndImagePathProperty(PropertyObject propertyObject, HashSet<ResourceValue> resourceValues)
        {
            var showImage = propertyObject.GetValueOrDefault(ShowImageProperty, false);
            var imagePath = propertyObject.GetValue(ImagePathProperty) as ResourceValue;
            if (imagePath == null)
            {
                return;
            }
            // No return here: an Image with ShowImage true reaches the last check and adds the
            // same value again, which the set absorbs.
            if (propertyObject.SubType == "Image")
            {
                resourceValues.Add(imagePath);
            }
            if (propertyObject.SubType == "CheckBox")
            {
                resourceValues.Add(imagePath);
                return;
            }
            if (showImage)
            {
                resourceValues.Add(imagePath);
            }
        }

        /// <summary>
        /// Adds a warning, not an error, naming the WebBrowser object and its screen as parent;
        /// nothing is added when the flag is false.
        /// </summary>
        private static void AddWebBrowserNotSupportedError(PropertyObject screenModel, List<ValidationModel> errors, bool webBrowserNotSupported, PropertyObject propertyObject)
        {
            if (webBrowserNotSupported)
            {
                errors.Add(new ValidationModel()
                {
                    UniqueId = Guid.NewGuid(),
                    IsInlineValidation = false,
                    ErrorMessageKey = "WARNING_WEBBROWSER_KANPAI",
                    ErrorLevel = ErrorLevel.ValidationWarning,
                    Metadata = new Dictionary<string, object>
                    {
                        ["Parameters"] = "WebBrowser"
                    },
                    ObjectType = propertyObject.Type,
                    ObjectUniqueId = propertyObject.UniqueId,
                    ObjectFullName = propertyObject.Name,
                    Subtype = propertyObject.SubType,
                    ParentIds = new List<Guid>
                    {
                        screenModel.UniqueId
                    }
                });
            }
        }

        /// <summary>
        /// Collects the image of each States entry that is a struct with ShowImage true and a
        /// resource ImagePath, then the Invalid property's image; a missing or non-list States
        /// still lets the Invalid image be checked.
        /// </summary>
        private static void AddStatesToResourceValue(PropertyObject propertyObject, HashSet<ResourceValue> resourceValues)
        {
            if (propertyObject.GetValue("States") is ListProperty listProperty)
            {
                foreach (var property in listProperty)
                {
                    if (property is not StructProperty structProperty)
                    {
                        continue;
                    }
                    var showImage = structProperty.GetValueOrDefault(ShowImageProperty, false);
                    if (!showImage)
                    {
                        continue;
                    }
                    if (structProperty.GetValue(ImagePathProperty) is ResourceValue resourceValue)
                    {
                        resourceValues.Add(resourceValue);
                    }
                }
            }

            var resourceValueInvalid = GetResourceValue(propertyObject, "Invalid");
            if (resourceValueInvalid != null)
            {
                resourceValues.Add(resourceValueInvalid);
            }
        }

        /// <summary>
        /// Returns an image only when the named property is a collection with ShowImage true and a
        /// resource ImagePath; every other case yields null.
        /// </summary>
        private static ResourceValue GetResourceValue(PropertyObject propertyObject, string propertyName)
        {
            if (propertyObject.GetValue(propertyName) is not PropertyCollection propertyCollection)
            {
                return null;
            }
            if (!propertyCollection.GetValueOrDefault(ShowImageProperty, false))
            {
                return null;
            }
            if (propertyCollection.GetValue(ImagePathProperty) is ResourceValue resourceValue)
            {
                return resourceValue;
            }
            return null;
        }

        /// <summary>
        /// Looks the key up in the target's limits; no entry means no check and a null result.
        /// </summary>
        private async Task<ValidationModel> GetValidationModel(string key, string errorKey, int currentCount, ErrorLevel level, PropertyObject propertyObject, Guid screenId)
        {
            var limits = await GetLimits().ConfigureAwait(false);
            return !limits.TryGetValue(key, out int max) ? null : GetValidationModel(currentCount, max, errorKey, level, propertyObject, screenId);
        }

        /// <summary>
        /// Reports the screen itself as the object, with the screen id as ObjectUniqueId; for
        /// example, a limit of 50 with 51 objects returns an error carrying 50 in Parameters, while
        /// 50 objects return null.
        /// </summary>
        private static ValidationModel GetValidationModel(int currentCount, int max, string errorKey, ErrorLevel level,
                                                                            PropertyObject propertyObject, Guid screenId)
        {
            if (currentCount > max)
            {
                return new ValidationModel
                {
                    UniqueId = Guid.NewGuid(),
                    ObjectFullName = propertyObject.Name,
                    ObjectType = propertyObject.Type,
                    Subtype = propertyObject.SubType,
                    ObjectUniqueId = screenId,
                    IsInlineValidation = false,
                    ErrorMessageKey = errorKey,
                    ErrorLevel = level,
                    Metadata = new Dictionary<string, object>
                    {
                        ["Parameters"] = max
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Resolves the target service from the factory on each call and reads the limits table
        /// from the current target.
        /// </summary>
        private async Task<IDictionary<string, int>> GetLimits()
        {
            var targetService = ValidationContext.ServiceFactory.GetService<ITargetService>();
            var target = await targetService.GetCurrentTargetAsync().ConfigureAwait(false);
            // A null TargetDeviceInfo yields no limits, so no limit check is made, as ValidateAsync
            // also tolerates it. This runs once per GetValidationModel call, so
            // each screen queries the current target twice.
            return target.TargetDeviceInfo?.Limits ?? new Dictionary<string, int>();
        }
    }

}
