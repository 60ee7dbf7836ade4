/*
 * Writes the accessory settings used at run time. It streams every accessory from the accessory
 * service, pairs it with the current target, turns each accessory into a small output record and
 * serializes the list to Project1.Accessories.dat in the application folder of the output path.
 * GenerateAsync runs these steps in order: enumerate, build, then write. Variable bindings in an
 * accessory are resolved through the generation context's shared property value cache to the
 * numeric Id of the bound object. The key code is carried only for Linux targets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.AccessoryManagement;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using PrimitiveValueConverter = Domain.Core.Common.PrimitiveValueConverter;
using Domain.Core.TargetManagement;
using Bellero.Shared.Serialization;

namespace Domain.Core.CodeGeneration
{
    internal class AccessoryCodeGenerator : ComponentCodeGenerator
    {
        #region Fields

        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Supplies the progress reporter, the property value cache and the output path that the
        /// methods below use.
        /// </summary>
        private readonly CodeGenerationContext _codeGenerationContext;
        private const string AccessoryFileName = "Project1.Accessories.dat";

        #endregion

        #region Constructor(s)

        internal AccessoryCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException("serviceFactory");
            _codeGenerationContext = context ?? throw new ArgumentNullException("context");
        }
        #endregion

        #region Method(s)
        public async override Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The sequence is only enumerated inside CreateAccessoryOutputCollection, which passes
            // the token on through WithCancellation.
            var accessoryCollection = GetAccessoriesAsync(cancellationToken);
            var currentTarget = await GetCurrentTargetAsync().ConfigureAwait(false);
            var accessoryEntityCollection = await CreateAccessoryOutputCollection(accessoryCollection, currentTarget, cancellationToken).ConfigureAwait(false);
            // The file is written only after the whole list has been built, so an exception or
            // cancellation while reading accessories writes no file.
            WriteToAccessoryOutputPath(accessoryEntityCollection);
            return GenerationOutput.Success;
        }

        private async Task<List<AccessoryOutput>> CreateAccessoryOutputCollection(IAsyncEnumerable<Accessory> accessoryCollection, Target target, CancellationToken cancellationToken)
        {
            _codeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_ACCESSORIES"));
            var accessoryOutputCollection = new List<AccessoryOutput>();
            // Bindings are resolved one accessory at a time, and each lookup is awaited before the
            // next accessory is read.
            await foreach (var accessory in accessoryCollection.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Each accessory becomes one record. KeyCode is kept only when the target OS
                // equals "Linux" exactly, so other targets, or another casing of the name, get
                // null.
                var accessoryOutput = new AccessoryOutput()
                {
                    Type = PrimitiveValueConverter.ConvertToString(accessory.AccessoryType),
                    Config = new AccessoryConfig()
                    {
                        SaveDataIn = accessory.GetValue("SaveDataIn"),
                        ScannedStrings = await GetVariableIdAsync(accessory, "ScannedStrings").ConfigureAwait(false),
                        NumberOfBytes = await GetVariableIdAsync(accessory, "NumberOfBytes").ConfigureAwait(false),
                        KeyCode = target.TargetDeviceInfo.TargetOS == "Linux" ? PrimitiveValueConverter.TryConvertToNumber<int>(accessory.GetValue("KeyCode")) : null
                    }
                };
                accessoryOutputCollection.Add(accessoryOutput);
            }
            return accessoryOutputCollection;
        }

        private Task<Target> GetCurrentTargetAsync() => _serviceFactory.GetService<ITargetService>().GetCurrentTargetAsync();

        private IAsyncEnumerable<Accessory> GetAccessoriesAsync(CancellationToken token)
        {
            var accessoryService = _serviceFactory.GetService<IAccessoryService>();
            return accessoryService.GetByFilterAsync<Accessory>(null, null, token);
        }

        private async Task<long?> GetVariableIdAsync(Accessory accessory, string propertyFullName)
        {
            var saveDataIn = PrimitiveValueConverter.TryConvertToNumber<int>(accessory.GetValue("SaveDataIn"));
            // Both ids are resolved only when SaveDataIn converts to a number above zero and the
            // property holds a binding. For example, SaveDataIn 0, or a literal value in
            // ScannedStrings, gives null.
            if (saveDataIn > 0 && accessory.GetValue(propertyFullName) is BindingValue bindingValue)
            {
                var scannedStringsVariableId = await GetVariableIdAsync(bindingValue).ConfigureAwait(false);
                return scannedStringsVariableId;
            }
            return null;
        }

        private async Task<long> GetVariableIdAsync(BindingValue bindingValue)
        {
            var bindingSource = BindingValidationHelper.TryGetPrimarySource(bindingValue);
            // Boxing the ObjectId lets a missing id be rejected with a clear message before the
            // Guid cast.
            var objectId = (object?)bindingSource.ObjectId ?? throw new InvalidDataException("ObjectId of BindingSource cannot be null in code generation.");
            var objectType = bindingSource.ObjectType;
            var cache = _codeGenerationContext.PropertyValueCache;
            // A null result from the cache is reported as ObjectNotFoundException, carrying the
            // binding's object id and type.
            var result = await cache.GetPropertiesAsync(objectType, (Guid)objectId, null).ConfigureAwait(false);
            if (result == null)
            {
                throw new ObjectNotFoundException((Guid)bindingSource.ObjectId, bindingSource.ObjectType);
            }
            result.TryGetPropertyValue<long>("Id", out var id);
            return id;
        }

        private void WriteToAccessoryOutputPath(IEnumerable<AccessoryOutput> accessoryEntityCollection)
        {
            // The file always goes to the application subfolder, for example
            // OutputPath/application/Project1.Accessories.dat.
            var outputDbLocation = Path.Combine(_codeGenerationContext.OutputPath, "application", AccessoryFileName);
            Serializer.SerializeToFile(accessoryEntityCollection, outputDbLocation, false, false);
        }

        #region Private class(es)

        private sealed class AccessoryOutput
        {
            public string? Type { get; set; }
            public AccessoryConfig? Config { get; set; }
        }

        /// <summary>
        /// Values stay typed as object, so each one is serialized with the type it was read or
        /// resolved with: raw property values, long ids or an int key code.
        /// </summary>
        private sealed class AccessoryConfig
        {
            public object? SaveDataIn { get; set; }
            public object? NumberOfBytes { get; set; }
            public object? ScannedStrings { get; set; }
            public object? KeyCode { get; set; }
        }

        #endregion

        #endregion
    }
}
