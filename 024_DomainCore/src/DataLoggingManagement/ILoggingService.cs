/*
 * Declares the data-logging service contract. It combines paged data access from its base
 * interfaces with export that reports progress, import, and a call that returns all logging data.
 */
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;

namespace Domain.Core.DataLoggingManagement;

public interface ILoggingService : IServiceBase, IPagedDataProviderService
{
    Task<ExportResult> ExportAsync(ExportParams exportParams, ProgressReporter progressReporter, CancellationToken cancellationToken = default);

    Task<ImportResult> ImportAsync(ImportParams importParams, CancellationToken cancellationToken = default);
    
    Task<AllDataLogging> GetAllLoggingAsync( CancellationToken cancellationToken = default);
    
}
