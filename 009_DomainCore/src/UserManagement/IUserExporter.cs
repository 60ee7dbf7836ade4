using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// Exports the users and user groups of a project to a database file.
    /// </summary>
    internal interface IUserExporter
    {
        Task<ExportResult> ExportAsync(ExportParams args, ProgressReporter progressReporter, CancellationToken cancellationToken = default);
    }
}
