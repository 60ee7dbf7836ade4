/*
 * Import contract. ImportAsync performs the import, and progress is published through the Progress
 * event, the same shape as the export service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ImportExport;

public interface IImportService
{
    event EventHandler<ProgressEventArgs> Progress;

    Task<ImportResult> ImportAsync(ImportParams args, CancellationToken cancellationToken = default);
}
