/*
 * Turns a script block that describes a target-device operation into the anonymous objects the
 * code generator consumes, with the output shape chosen by the operation type fixed at
 * construction. GetScriptInfoAsync returns a small name/key descriptor for each operation.
 * GetActionInfoAsync checks its arguments synchronously and then hands off to one builder per
 * operation. Each builder reads the properties it needs from the block, throws a code-generation
 * exception that names the first missing one, and maps string choices to integers or patterns
 * through the lookup helpers at the end. The file-management and self-download builders also
 * resolve blocks attached to properties through CodeGeneratorHelper, using the injected script
 * service and generator factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Each instance serves exactly one operation type, so the same script block yields different
    /// output depending on which type the factory passed in; the class keeps no per-call state, so
    /// one instance can build output for many blocks.
    /// </summary>
    [SuppressMessage(category: "Microsoft.Design", checkId: "CA1062:Validate arguments of public methods", Justification = "This method is already validating the parameters")]
    internal class TargetOperationGenerator : IScriptGenerator
    {
        /// <summary>
        /// Passed unchanged to CodeGeneratorHelper.GetAttachedObjectInfoAsync whenever a property
        /// holds an attached block rather than a literal.
        /// </summary>
        private readonly IScriptService _scriptService;
        /// <summary>
        /// Passed along with the script service so that attached blocks can be turned into script
        /// objects by their own generators.
        /// </summary>
        private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
        /// <summary>
        /// Compared against the TargetOperation constants in both switches. It is not null-checked,
        /// so a null or unknown value makes GetScriptInfoAsync return null and makes
        /// GetActionInfoAsync throw a code-generation exception.
        /// </summary>
        private readonly string _targetOperationType;

        /// <summary>
        /// The service and factory are required and throw ArgumentNullException when null. The
        /// operation type is stored as given.
        /// </summary>
        public TargetOperationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, string targetOperationType)
        {
            _scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
            _scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
            _targetOperationType = targetOperationType;
        }

        /// <summary>
        /// Completes synchronously through Task.FromResult, and scriptName is not read. PhysicalLED
        /// has no case here, so it returns null just as an unknown type does, even though
        /// GetActionInfoAsync builds an action for it.
        /// </summary>
        public Task<object?> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(paramName: nameof(scriptBlock));
            }

            if (screenOutput == null)
            {
                throw new ArgumentNullException(paramName: nameof(screenOutput));
            }

            switch (_targetOperationType)
            {
                case TargetOperation.PerformRuntimeOperation:
                    // The operation type maps to the fixed name "RuntimeApp", which becomes both
                    // the name and the key of the descriptor. The other cases follow the same
                    // pattern with their own names.
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "RuntimeApp"));
                case TargetOperation.PerformExternalDeviceOperation:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "ExternalDevice"));
                case TargetOperation.Beep:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "BeepAction"));
                case TargetOperation.LaunchControlPanel:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "LaunchControlPanel"));
                case TargetOperation.LaunchApplication:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "LaunchApplication"));
                case TargetOperation.SelfDownload:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "SelfDownload"));
                case TargetOperation.PerformLocalStorageOperation:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "LocalStorage"));
                case TargetOperation.PerformFileOperation:
                    return Task.FromResult(GetScriptInfoBasedOnHmiFunctionType(name: "FileManagement"));
                // A null result means this operation has no script descriptor, as opposed to an
                // error.
                default:
                    return Task.FromResult<object?>(null);
            }
        }

        /// <summary>
        /// Builds the descriptor with name and key set to the same string.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        private static object GetScriptInfoBasedOnHmiFunctionType(string name)
        {
            // For example, "BeepAction" gives an object with name = "BeepAction" and key =
            // "BeepAction".
            return new { name, key = name };
        }

        /// <summary>
        /// The checks sit in a method that is not async so that a null argument throws
        /// ArgumentNullException at the call itself, instead of being stored in the returned task
        /// and surfacing only when that task is awaited.
        /// </summary>
        public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (scriptBlock is null)
            {
                throw new ArgumentNullException(paramName: nameof(scriptBlock));
            }

            if (screenOutput is null)
            {
                throw new ArgumentNullException(paramName: nameof(screenOutput));
            }

            return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
        }

        /// <summary>
        /// Only the file-management and self-download builders await, because they resolve attached
        /// blocks. The others run synchronously, and their result is wrapped by the async state
        /// machine.
        /// </summary>
        private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            switch (_targetOperationType)
            {
                case TargetOperation.PerformRuntimeOperation:
                    return GetRuntimeApplicationOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.PerformExternalDeviceOperation:
                    return GetExternalDeviceOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.Beep:
                    return GetBeepOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.LaunchControlPanel:
                    return GetLaunchControlPanelOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.LaunchApplication:
                    return GetLaunchApplicationOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.PerformLocalStorageOperation:
                    return GetLocalStorageOperationInfo(scriptBlock, screenOutput);
                case TargetOperation.PerformFileOperation:
                    // ConfigureAwait(false) keeps the continuation from being posted back to the
                    // caller's synchronization context. The same applies to every await in this
                    // class.
                    return await GetFileManagementOperationInfoAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);
                case TargetOperation.PhysicalLED:
                    return GetPhysicalLedOperation(scriptBlock, screenOutput);
                case TargetOperation.SelfDownload:
                    return await GetSelfDownloadOperationAsync(scriptBlock, scriptName, screenOutput)
                        .ConfigureAwait(false);
                // The message is the type followed by the fixed text. A null type concatenates as
                // an empty string, so the message begins with a space.
                default:
                    throw CodeGenerationExceptionHelper.CreateException(
                        _targetOperationType + " is not a valid Target Operation", scriptBlock, screenOutput);
            }
        }

        /// <summary>
        /// The four attached properties are resolved one after another, and each raw result is
        /// reduced to its value form by GetValueInfoForAttachedBlock. Mode and PortNumber are
        /// checked only after all four awaits, so a block missing Mode still resolves its
        /// attachments before it throws.
        /// </summary>
        private async Task<object> GetSelfDownloadOperationAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            object addressAttachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                    _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Address, screenOutput)
                    .ConfigureAwait(false);
            object addressValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(addressAttachedObjectInfo);
            object directoryAttachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                    _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Directory, screenOutput)
                    .ConfigureAwait(false);
            object directoryValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(directoryAttachedObjectInfo);
            object userNameAttachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                    _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.UserName, screenOutput)
                    .ConfigureAwait(false);
            object userNameValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(userNameAttachedObjectInfo);
            object passwordAttachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                    _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.Password, screenOutput)
                    .ConfigureAwait(false);
            object passwordValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(passwordAttachedObjectInfo);
            // Mode must be present as a string, and it is then mapped to an integer by
            // GetIntegerSelfDownloadModeEquivalent, which throws InvalidOperationException for
            // anything other than "Active" or "PASV".
            if (!scriptBlock.TryGetValue(PropertyKeys.Mode, out string? mode))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, PropertyKeys.Mode,
                    screenOutput);
            }

            // The port is read as an int and copied into the output unchanged, with no range
            // check.
            if (!scriptBlock.TryGetValue(PropertyKeys.PortNumber, out int port))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.PortNumber, screenOutput);
            }

            // The resolved address, directory, user name and password values are nested under the
            // fixed action name "downloadFromFtp", beside the integer mode and the port.
            return new
            {
                actionKey = new[] { "Scripts", "SelfDownload" },
                actionNameInfo = new
                {
                    name = "downloadFromFtp",
                    address = addressValueInfo,
                    directory = directoryValueInfo,
                    userName = userNameValueInfo,
                    password = passwordValueInfo,
                    mode = GetIntegerSelfDownloadModeEquivalent(mode),
                    port
                }
            };
        }

        /// <summary>
        /// Both LED properties are required strings. The type selects the action key, and the
        /// status becomes the action name.
        /// </summary>
        private static object GetPhysicalLedOperation(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.PhysicalLedStatus, out string? ledStatus))
            {
                // Callers here always pass a ScriptBlock, so the as-cast hands the same object to
                // the exception helper.
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.PhysicalLedStatus, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.PhysicalLedType, out string? ledType))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.PhysicalLedType, screenOutput);
            }

            // For example, with ledType "X" the key is ["PhysicalLED", "X"]. The key depends on
            // the block, unlike the fixed "Scripts" keys of the other builders.
            return new
            {
                actionKey = new[] { "PhysicalLED", ledType },
                actionNameInfo = new { name = ledStatus },
                actionNotes = "LED Status"
            };
        }

        /// <summary>
        /// The four string properties are all validated before any await, so a missing one fails
        /// without resolving attachments. The source path is then always resolved, the destination
        /// path only for non-delete operations, and the four strings are converted to integer
        /// codes.
        /// </summary>
        private async Task<object> GetFileManagementOperationInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.Operation, out string? fileOperation))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.Operation, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.SourceStorage, out string? sourceStorage))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.SourceStorage,
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.DestinationStorage, out string? destinationStorage))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.DestinationStorage,
                    screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.WhenConflict, out string? whenConflict))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock,
                    PropertyKeys.WhenConflict,
                    screenOutput);
            }

            object sourceAttachedObjectInfo =
                await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
                    _scriptGeneratorFactory, scriptBlock, scriptName, PropertyKeys.SourceFullPath, screenOutput)
                    .ConfigureAwait(false);
            object sourceValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(sourceAttachedObjectInfo);
            object? destinationValueInfo = null;
            // The comparison is ordinal, so only the exact OperationType.Delete value skips
            // resolving DestinationFullPath. A Delete block therefore needs no destination
            // attachment.
            if (!string.Equals(fileOperation, OperationType.Delete, StringComparison.Ordinal))
            {
                object destinationAttachedObjectInfo =
                    await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory,
                        scriptBlock, scriptName, PropertyKeys.DestinationFullPath, screenOutput)
                        .ConfigureAwait(false);
                destinationValueInfo =
                    CodeGeneratorHelper.GetValueInfoForAttachedBlock(destinationAttachedObjectInfo);
            }

            // These conversions throw a plain InvalidOperationException, not a code-generation
            // exception, when a stored value is outside the known set. They run after the awaits,
            // so an invalid value is detected only after the attachments have been resolved.
            int sourceStorageIntegerEquivalent = GetIntegerFileStorageEquivalent(storageType: sourceStorage);
            int destinationStorageIntegerEquivalent =
                GetIntegerFileStorageEquivalent(storageType: destinationStorage);
            int operationTypeIntegerEquivalent = GetIntegerFileManagementOperationEquivalent(operationType: fileOperation);
            int whenConflictIntegerEquivalent =
                GetIntegerFileManagementWhenConflictEquivalent(whenConflictType: whenConflict);

            // When the operation is Delete, destinationValueInfo stays null, and the output
            // carries an empty string in its place.
            return new
            {
                actionKey = new[] { "Scripts", "FileManagement" },
                actionNameInfo = new
                {
                    name = "FileManagement",
                    operation = operationTypeIntegerEquivalent,
                    sourceStorage = sourceStorageIntegerEquivalent,
                    source = sourceValueInfo,
                    destinationStorage = destinationStorageIntegerEquivalent,
                    destination = destinationValueInfo ?? string.Empty,
                    whenConflict = whenConflictIntegerEquivalent
                },
                actionNotes = "FileManagement"
            };
        }

        /// <summary>
        /// The Operation property, stored in a variable named storage, becomes the action name
        /// unchanged. No mapping or validation of its value takes place.
        /// </summary>
        private static object GetLocalStorageOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.Operation, out string? storage))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Operation, screenOutput);
            }

            return new
            {
                actionKey = new[] { "Scripts", "LocalStorage" },
                actionNameInfo = new { name = storage },
                actionNotes = "InternalStorage"
            };
        }

        /// <summary>
        /// Builds a mutable dictionary rather than an anonymous object, because its entries depend
        /// on two flags: the window-title entries appear only when multiple instances are
        /// prevented, and the position and size entries appear only when the location is
        /// customized.
        /// </summary>
        private static object GetLaunchApplicationOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            // Path and Parameter are optional and default to an empty string, unlike the three
            // flags that follow, which must be present.
            string appPath = scriptBlock.GetValueOrDefault(PropertyKeys.Path, string.Empty);
            string parameter = scriptBlock.GetValueOrDefault(PropertyKeys.Parameter, string.Empty);
            if (!scriptBlock.TryGetValue(PropertyKeys.PreventMultipleInstance, out bool preventMultipleInstance))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.PreventMultipleInstance, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.AlwaysOnTop, out bool alwaysOnTop))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.AlwaysOnTop, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.CustomizeLocation, out bool customizeLocation))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.CustomizeLocation, screenOutput);
            }

            // Name is always "Start". These four entries appear in every result.
            var launchApplicationInfo = new Dictionary<string, object>
            {
                {"Name", "Start"},
                {"ExePath", appPath},
                {"Parameter", parameter},
                {"PreventMultipleInstance", preventMultipleInstance}
            };
            // WindowTitle and FindWholeWindow become required only in this branch, so a block that
            // allows multiple instances may omit them.
            if (preventMultipleInstance)
            {
                if (!scriptBlock.TryGetValue(PropertyKeys.WindowTitle, out string? windowTitle))
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                        scriptBlock as ScriptBlock, PropertyKeys.WindowTitle, screenOutput);
                }

                if (!scriptBlock.TryGetValue(PropertyKeys.FindWholeWindow, out bool findWholeWindowTitle))
                {
                    throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                        scriptBlock as ScriptBlock, PropertyKeys.FindWholeWindow, screenOutput);
                }

                // Because the keys come from PropertyKeys and fixed strings, Dictionary.Add would
                // throw if two of them shared a name.
                launchApplicationInfo.Add(PropertyKeys.WindowTitle, windowTitle);
                launchApplicationInfo.Add("FindWholeWindowTitlesOnly", findWholeWindowTitle);
            }

            // The customizeLocation flag is stored under the LocationOnDesktop key, so the output
            // key differs from the property it was read from.
            launchApplicationInfo.Add(PropertyKeys.LocationOnDesktop, customizeLocation);
            launchApplicationInfo.Add(PropertyKeys.AlwaysOnTop, alwaysOnTop);

            // Without a custom location the action is returned here, before X, Y, Width and Height
            // are read, so those properties may be absent.
            if (!customizeLocation)
            {
                return new
                {
                    actionKey = new[] { "Scripts", "LaunchApplication" },
                    actionNameInfo = launchApplicationInfo,
                    actionNotes = "PCApplication"
                };
            }
            // X and Y are read as int, which allows negative positions, while Width and Height are
            // read as uint. A value stored under a different type fails TryGetValue and is
            // reported as missing.
            if (!scriptBlock.TryGetValue(PropertyKeys.X, out int x))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.X, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Y, out int y))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Y, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Width, out uint width))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Width, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Height, out uint height))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Height, screenOutput);
            }


            // The four coordinates are added after the flags, so they come last in the
            // dictionary's enumeration order.
            launchApplicationInfo.Add(PropertyKeys.X, x);
            launchApplicationInfo.Add(PropertyKeys.Y, y);
            launchApplicationInfo.Add(PropertyKeys.Width, width);
            launchApplicationInfo.Add(PropertyKeys.Height, height);

            return new
            {
                actionKey = new[] { "Scripts", "LaunchApplication" },
                actionNameInfo = launchApplicationInfo,
                actionNotes = "PCApplication"
            };
        }


        /// <summary>
        /// Follows the same rule as the application launcher: both flags are required, and
        /// coordinates are required only when the location is customized. Here the result is an
        /// anonymous object, not a dictionary.
        /// </summary>
        private static object GetLaunchControlPanelOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.AlwaysOnTop, out bool alwaysOnTop))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.AlwaysOnTop, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.CustomizeLocation, out bool customizeLocation))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.CustomizeLocation, screenOutput);
            }

            // Equals on the boxed bool has the same effect as testing !customizeLocation. In this
            // branch the output sets customizeLocation to the literal false.
            if (Equals(customizeLocation, false))
            {
                return new
                {
                    actionKey = new[] { "Scripts", "LaunchControlPanel" },
                    actionNameInfo = new
                    {
                        name = "Start",
                        customizeLocation = false,
                        alwaysOnTop
                    },
                    actionNotes = "PCApplication"
                };
            }

            // Position and size use the same types as the application launcher: int for X and Y,
            // uint for Width and Height.
            if (!scriptBlock.TryGetValue(PropertyKeys.X, out int x))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.X, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Y, out int y))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Y, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Width, out uint width))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Width, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Height, out uint height))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Height, screenOutput);
            }

            return new
            {
                actionKey = new[] { "Scripts", "LaunchControlPanel" },
                actionNameInfo = new
                {
                    name = "Start",
                    customizeLocation,
                    alwaysOnTop,
                    x,
                    y,
                    width,
                    height
                },
                actionNotes = "PCApplication"
            };
        }

        /// <summary>
        /// BeepType must be present as a string and is translated to a pattern number through
        /// BeepTypeToPatternTypeMapping.
        /// </summary>
        private static object GetBeepOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.BeepType, out string? beepType))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.BeepType, screenOutput);
            }

            // The dictionary indexer compares keys exactly and case-sensitively. Any beep type
            // other than "On", "Off" or "OneShot" throws KeyNotFoundException instead of a
            // code-generation exception.
            return new
            {
                actionKey = new[] { "Scripts", "BeepAction" },
                actionNameInfo = new
                {
                    name = "beepAction",
                    pattern = BeepTypeToPatternTypeMapping[beepType]
                },
                actionNotes = "Beep"
            };
        }

        /// <summary>
        /// Operation passes through as the action name, and the storage value passes through as the
        /// device, after one rename.
        /// </summary>
        private static object GetExternalDeviceOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.Operation, out string? operation))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Operation, screenOutput);
            }

            if (!scriptBlock.TryGetValue(PropertyKeys.Storage, out string? externalDevice))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Storage, screenOutput);
            }

            // Only the exact ordinal string "USBStorage" is shortened to "USB". Every other
            // storage value is emitted as stored.
            if (string.CompareOrdinal(externalDevice, "USBStorage") == 0)
            {
                externalDevice = "USB";
            }

            return new
            {
                actionKey = new[] { "Scripts", "ExternalDevice" },
                actionNameInfo = new
                {
                    name = operation,
                    device = externalDevice
                },
                actionNotes = "ExternalDevice"
            };
        }

        /// <summary>
        /// The Operation string becomes the action name unchanged under the fixed key
        /// "Scripts"/"RuntimeApp".
        /// </summary>
        private static object GetRuntimeApplicationOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
        {
            if (!scriptBlock.TryGetValue(PropertyKeys.Operation, out string? operation))
            {
                throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(
                    scriptBlock as ScriptBlock, PropertyKeys.Operation, screenOutput);
            }

            return new
            {
                actionKey = new[] { "Scripts", "RuntimeApp" },
                actionNameInfo = new { name = operation },
                actionNotes = "Runtime Application"
            };
        }

        /// <summary>
        /// String switch arms compare ordinally and case-sensitively. A null or unrecognized
        /// storage type falls to the discard arm and throws InvalidOperationException.
        /// </summary>
        private static int GetIntegerFileStorageEquivalent(string storageType)
        {
            return storageType switch
            {
                "USBStorage" => ScriptBlockConstants.TargetOperation.IntUsbStorage,
                "SDCard" => ScriptBlockConstants.TargetOperation.IntSdCard,
                "LocalStorage" => ScriptBlockConstants.TargetOperation.IntLocalStorage,
                _ => throw new InvalidOperationException("Not a valid storage type"),
            };
        }

        /// <summary>
        /// Maps the three OperationType constants to their integer codes. Any other string,
        /// including null, throws.
        /// </summary>
        private static int GetIntegerFileManagementOperationEquivalent(string operationType)
        {
            return operationType switch
            {
                OperationType.CopyPaste => ScriptBlockConstants.TargetOperation.IntCopyPaste,
                OperationType.CutPaste => ScriptBlockConstants.TargetOperation.IntCutPaste,
                OperationType.Delete => ScriptBlockConstants.TargetOperation.IntDelete,
                _ => throw new InvalidOperationException("Not a valid operation type"),
            };
        }

        /// <summary>
        /// Maps the four conflict policies to their integer codes. Any other value throws
        /// InvalidOperationException.
        /// </summary>
        private static int GetIntegerFileManagementWhenConflictEquivalent(string whenConflictType)
        {
            return whenConflictType switch
            {
                WhenConflictType.Overwrite => ScriptBlockConstants.TargetOperation.IntOverwrite,
                WhenConflictType.Skip => ScriptBlockConstants.TargetOperation.IntSkip,
                WhenConflictType.KeepBoth => ScriptBlockConstants.TargetOperation.IntKeepBoth,
                WhenConflictType.ConfirmationMessage => ScriptBlockConstants.TargetOperation.IntConfirmationMessage,
                _ => throw new InvalidOperationException("Not a valid whenConflict type"),
            };
        }

        /// <summary>
        /// Only "Active" and "PASV" are accepted, matched exactly, and each maps to its own integer
        /// constant.
        /// </summary>
        private static int GetIntegerSelfDownloadModeEquivalent(string modeType)
        {
            return modeType switch
            {
                "Active" => ScriptBlockConstants.TargetOperation.IntSelfDownloadActive,
                "PASV" => ScriptBlockConstants.TargetOperation.IntPasv,
                _ => throw new InvalidOperationException("Not a valid mode type")
            };
        }

        /// <summary>
        /// Static and shared by all instances. It is only read through the indexer in
        /// GetBeepOperationInfo and is never modified.
        /// </summary>
        private static readonly Dictionary<string, int> BeepTypeToPatternTypeMapping = new()
        {
            {"On", 1},
            {"Off", 4},
            {"OneShot", 0}
        };
    }
}
