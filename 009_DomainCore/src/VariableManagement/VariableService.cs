/*
 * Keeps variables, variable folders and variable types in step with equipment changes, and hands
 * import, export, counting and size queries to repositories and helper classes. When an equipment
 * property changes, the binding service finds the variables whose Source is bound to that
 * equipment. Each of those variables may then get its device address rebuilt by the driver
 * manager, and all the changes are applied as one batch of patches. When an equipment is renamed,
 * the folder with the old name is renamed and the type repository updates the dependent
 * properties. Every operation works against the store given by StoreInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Immutable;
using Domain.Core.VariableManagement.ImportExport;

namespace Domain.Core.VariableManagement
{
  // ReSharper disable once RedundantExtendsListEntry
  internal class VariableService : VirtualizedServiceBase, IVariableService
  {
    /// <summary>
    /// Repositories for this service come from a VariableRepositoryFactory built on the shared
    /// service provider.
    /// </summary>
    public VariableService(IServiceDependencies serviceDependencies) : base(null, new VariableRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
    {
    }

    public Task<ImportResult> Import(ImportParams importParams, CancellationToken cancellationToken = default)
    {
      // A new importer is created on each call and bound to the current StoreInfo, so no import
      // state carries over between calls.
      var variableImporter = new VariableImporter(ServiceDependencies, StoreInfo);
      return variableImporter.ImportAsync(importParams, cancellationToken);
    }

    public Task<IList<string>> GetAllUserDefinedTypesAsync(
      CancellationToken cancellationToken = new CancellationToken())
    {
      return this.CreateRepository<VariableType>().Cast<VariableTypeRepository>().GetAllUserDefinedTypesAsync(cancellationToken);
    }

    /// <summary>
    /// The null check runs before any await, so a null equipment throws at once instead of coming
    /// back as a faulted task.
    /// </summary>
    public Task UpdateDeviceAddressOnEquipmentPropertyChangeAsync(Equipment equipment, CancellationToken cancellationToken = default)
    {
      if (equipment is null)
      {
        throw new ArgumentNullException(nameof(equipment));
      }

      return UpdateDeviceAddressOnEquipmentPropertyChangeCoreAsync(equipment, cancellationToken);
    }

    private async Task UpdateDeviceAddressOnEquipmentPropertyChangeCoreAsync(Equipment equipment, CancellationToken cancellationToken)
    {
      var driverManager = ServiceDependencies.ServiceProvider.GetService<IDriverManagerInterface>();
      // The driver is looked up by the equipment's ParentId through the driver service for the
      // same store. If no such driver exists, there is no schema to rebuild addresses from and the
      // method ends.
      var equipmentSchema = await ((IServiceBase)ServiceDependencies.ServiceProvider.GetService<IServiceFactory<IDriverService>>().GetService(StoreInfo))
        .GetByIdAsync<Driver>(equipment.ParentId, cancellationToken: cancellationToken).ConfigureAwait(false);
      if (equipmentSchema is null)
      {
        return;
      }
      // Collects the ids of the variables whose Source property is bound to this equipment.
      var variableIds = await GetBindingService().GetBySourceFilterAsync(
        s => s.ObjectType == ObjectType.Equipment && s.ObjectId == equipment.UniqueId, 
        b => b.BindingTarget.ObjectType == ObjectType.Variable && b.TargetProperty == nameof(Variable.Source) ,
        b => b.BindingTarget.ObjectId, cancellationToken).ConfigureAwait(false);
      if (variableIds.Count == 0)
      {
        return;
      }
      var patches = new List<IPatch<Variable>>();
      var patchFactory = ServiceDependencies.ServiceProvider.GetService<IPatchFactory>();
      // The type collection is loaded once and reused for every variable in the loop.
      var variableTypeCollection = await GetAllVariableTypeInfoAsync(cancellationToken).ConfigureAwait(false);

      // Only the four fields in VariableDeviceAddressInfo are read for the bound variables, not
      // whole Variable objects.
      await foreach (var variableDeviceAddressInfo in GetByFilterAsync<Variable, VariableDeviceAddressInfo>(
        x => variableIds.Contains(x.UniqueId),
        x => new VariableDeviceAddressInfo(x.UniqueId, x.DataType, x.IsSymbolVariable, x.DeviceAddress),
        cancellationToken).ConfigureAwait(false))
      {
        var variableType = GetFirstPrimitiveElementType(variableDeviceAddressInfo.DataType, variableTypeCollection);
        // Variables whose element type resolves to UserDefined are left untouched.
        if(variableType == VariableTypes.UserDefined)
        {
          continue;
        }
        var currentDeviceAddress = variableDeviceAddressInfo.DeviceAddress;
        // An address is not rebuilt when it is empty, when the variable is a symbol variable, or
        // when it contains "$" or "@". In those cases the current address is patched back
        // unchanged.
        var shouldSkipReplacement = string.IsNullOrEmpty(currentDeviceAddress) ||
                               variableDeviceAddressInfo.IsSymbolVariable ||
                               currentDeviceAddress.Contains("$") ||
                               currentDeviceAddress.Contains("@");

        if (!shouldSkipReplacement)
        {
          var replacedAddress = driverManager.RebuildAddressString(
            equipment, 
            variableDeviceAddressInfo.DeviceAddress, 
            variableType,
            equipmentSchema);

          // A rebuilt address equal to the current one needs no patch. For example, if "A"
          // rebuilds to "A", the variable is skipped.
          if(currentDeviceAddress == replacedAddress)
          {
            continue;
          }

          // An empty rebuilt address keeps the current address, so a failed rebuild never clears
          // DeviceAddress.
          if (!string.IsNullOrEmpty(replacedAddress))
          {
            currentDeviceAddress = replacedAddress;
          }

        }
        var patch = patchFactory.CreatePatch<Variable>(variableDeviceAddressInfo.UniqueId);
        patch.Replace(nameof(Variable.DeviceAddress), currentDeviceAddress);
        patches.Add(patch);
      }

      // All patches go out in a single ApplyPatchesAsync call, and only when at least one was
      // created.
      if (patches.Count > 0)
      {
        await ApplyPatchesAsync(patches, cancellationToken).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Read-only projection of a variable, holding just what the address update needs.
    /// </summary>
    private sealed class VariableDeviceAddressInfo
    {
      public VariableDeviceAddressInfo(Guid uniqueId, string dataType, bool isSymbolVariable, string deviceAddress)
      {
        DataType = dataType;
        IsSymbolVariable = isSymbolVariable;
        DeviceAddress = deviceAddress;
        UniqueId = uniqueId;
      }

      public Guid UniqueId { get; }

      public string DataType { get; }

      public bool IsSymbolVariable { get; }

      public string DeviceAddress { get; }
    }

    /// <summary>
    /// The work runs in a local async function that captures the method's parameters.
    /// </summary>
    public Task UpdateEquipmentNameReplace(EquipmentRenameInfo equipmentRenameInfo, CancellationToken cancellationToken = default)
    {
      return UpdateEquipmentNameReplaceAsync();

      async Task UpdateEquipmentNameReplaceAsync()
      {
        // An empty old or new name means there is nothing to rename, so neither folders nor types
        // change.
        if (string.IsNullOrEmpty(equipmentRenameInfo.OldName) || string.IsNullOrEmpty(equipmentRenameInfo.NewName))
        {
          return;
        }

        var patchFactory = ServiceDependencies.ServiceProvider.GetService<IPatchFactory>();

        // Only the first folder whose Name equals the old name is renamed, even if more than one
        // matches.
        var variableFolder = await GetNamesAndIdsAsync<VariableFolder>(x => x.Name == equipmentRenameInfo.OldName, cancellationToken)
          .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (variableFolder is not null)
        {
          var patches = new List<IPatch<VariableFolder>>(1);
          var patch = patchFactory.CreatePatch<VariableFolder>(variableFolder.UniqueId);
          patch.Replace(nameof(VariableFolder.Name), equipmentRenameInfo.NewName);
          patches.Add(patch);
          await ApplyPatchesAsync(patches, cancellationToken).ConfigureAwait(false);
        }
        // The type repository returns the changes it made. They are published only when there are
        // any.
        var changes = await CreateRepository<VariableType>().Cast<VariableTypeRepository>().UpdatePropertiesOnEquipmentRenameAsync(equipmentRenameInfo, cancellationToken).ConfigureAwait(false);
        if (changes.Count > 0)
        {
          PublishChanges(changes);
        }
      }
    }

    public Task<ExportResult> Export(ExportParams exportParams,
      ProgressReporter progressReporter,
      CancellationToken cancellationToken = default)
    {
      // The exporter gets this service itself, so it reads data through the same store.
      var variableExporter = new VariableExporter(this, ServiceDependencies.ServiceProvider);
      return variableExporter.ExportAsync(exportParams,
        progressReporter,
        cancellationToken);
    }

    public Task<double> CalculateVariableSizeAsync(ICollection<Guid> objectIds,
      CancellationToken cancellationToken = default)
    {
      return this.CreateRepository<Variable>().Cast<VariableRepository>().CalculateVariableSizeAsync(objectIds, cancellationToken);
    }

    public Task<int> GetUdtArrayCountAsync(CancellationToken cancellationToken = default)
    {
      // Counts top-level types (ParentId null) that have a non-empty Dimension, which are the UDT
      // arrays.
      return this.GetCountAsync<VariableType>(v => !String.IsNullOrEmpty(v.Dimension) && v.ParentId == null,
        GetCountOptions.Optimized(),
        cancellationToken);
    }

    public Task<int> GetUdtStructureCountAsync(CancellationToken cancellationToken = default)
    {
      // Counts top-level types with an empty Dimension, which are the UDT structures. These two
      // counts add up to GetAllUdtCountAsync.
      return this.GetCountAsync<VariableType>(v => String.IsNullOrEmpty(v.Dimension) && v.ParentId == null,
        GetCountOptions.Optimized(),
        cancellationToken);
    }

	    public Task<int> GetAllUdtCountAsync(CancellationToken cancellationToken = default)
    {
      return this.GetCountAsync<VariableType>(v => v.ParentId == null,
        GetCountOptions.Optimized(),
        cancellationToken);
    }

    /// <summary>
    /// Uses the same structure filter as GetUdtStructureCountAsync but returns the matching ids.
    /// </summary>
    public async Task<IList<Guid>> GetAllStructureIdsAsync(CancellationToken cancellationToken = default)
    {
      var structureIds = await this
        .GetByFilterAsync<VariableType, Guid>(v => String.IsNullOrEmpty(v.Dimension) && v.ParentId == null, v => v.UniqueId, cancellationToken)
        .ToListAsync(cancellationToken).ConfigureAwait(false);

      return structureIds;
    }

    public Task<int> GetAllVariableCountAsync(Guid? folderId = default,
      CancellationToken cancellationToken = default)
    {
      // Counts only non-array variables whose DataType is a primitive type name. A null folderId
      // counts across all folders, otherwise only the given folder is counted.
      return this.GetCountAsync<Variable>(v =>
          !v.IsArray && VariableType.PrimitiveTypeNames.Contains(v.DataType) && (folderId == null || v.FolderId == folderId),
        GetCountOptions.Optimized(),
        cancellationToken);
    }

    public Task<double> CalculateVariableSizeAsync(CancellationToken cancellationToken = default)
    {
      return this.CreateRepository<Variable>().Cast<VariableRepository>().CalculateVariableSizeAsync(cancellationToken);
    }

    public Task<IVariableTypeCollection> GetAllVariableTypeInfoAsync(CancellationToken cancellationToken = default)
    {
      return CreateRepository<VariableType>().Cast<VariableTypeRepository>().GetAllVariableTypeInfoAsync(cancellationToken);
    }

    /// <summary>
    /// Resolves a data type string to a VariableTypes value. A string that parses to a non-default
    /// member is used directly. Anything else, such as the name of a user structure or a value
    /// parsing to the default member, goes to the type collection, which finds the first primitive
    /// element type.
    /// </summary>
    private static VariableTypes GetFirstPrimitiveElementType(string dataType, IVariableTypeCollection variableTypeCollection)
    {
      if (!Enum.TryParse(dataType, out VariableTypes variableType) || variableType == default)
      {
        return variableTypeCollection.GetFirstPrimitiveElementType(dataType);
      }

      return variableType;
    }
  }
}
