using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Global variables, variable types and variable folders of a project: data access, import and
    /// export, counts and sizes, and the updates that follow equipment changes.
    /// </summary>
    public interface IVariableService : IServiceBase, IPagedDataProviderService
    {
        Task<ImportResult> Import(ImportParams importParams, CancellationToken cancellationToken = default);

        Task<ExportResult> Export(ExportParams exportParams, ProgressReporter progressReporter,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Full names of all user-defined types.
        /// </summary>
        Task<IList<string>> GetAllUserDefinedTypesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Rebuilds the device addresses of the variables bound to the equipment after its properties
        /// change.
        /// </summary>
        Task UpdateDeviceAddressOnEquipmentPropertyChangeAsync(Equipment equipment, CancellationToken cancellationToken = default);

        /// <summary>
        /// Renames the variable folder and the variable type properties that carry the equipment's old
        /// name.
        /// </summary>
        Task UpdateEquipmentNameReplace(EquipmentRenameInfo equipmentRenameInfo, CancellationToken cancellationToken = default);

        /// <summary>
        /// Size of the given variables.
        /// </summary>
        Task<double> CalculateVariableSizeAsync(ICollection<Guid> objectIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Size of all variables.
        /// </summary>
        Task<double> CalculateVariableSizeAsync(CancellationToken cancellationToken = default);

        Task<int> GetUdtArrayCountAsync(CancellationToken cancellationToken = default);

        Task<int> GetUdtStructureCountAsync(CancellationToken cancellationToken = default);

        Task<int> GetAllUdtCountAsync(CancellationToken cancellationToken = default);

        Task<IList<Guid>> GetAllStructureIdsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts non-array variables of primitive types, in one folder or, with no folder id, in all.
        /// </summary>
        Task<int> GetAllVariableCountAsync(Guid? folderId = default, CancellationToken cancellationToken = default);

        Task<IVariableTypeCollection> GetAllVariableTypeInfoAsync(CancellationToken cancellationToken = default);
    }
}
