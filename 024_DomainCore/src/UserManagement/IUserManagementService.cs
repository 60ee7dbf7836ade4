/*
 * User management on top of the base and paged data services. It imports and exports users, with
 * export progress sent to a ProgressReporter, reads user settings, and checks whether a security
 * level number is valid.
 */
using System.Threading;
using System.Threading.Tasks;

using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.UserManagement
{
	public interface IUserManagementService : IServiceBase, IPagedDataProviderService
    {
        Task<ImportResult> ImportAsync(UserImportParams importParams, CancellationToken cancellationToken = default);

        Task<ExportResult> ExportAsync(UserExportParams userParams, ProgressReporter progressReporter, CancellationToken cancellationToken = default);

        Task<UserSettings> GetUserSettingAsync(CancellationToken cancellationToken = default);
        Task<bool> IsValidSecurityLevelAsync(int securityLevel, CancellationToken cancellationToken = default);
    }
}
