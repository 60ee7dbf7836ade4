/*
 * Export contract. ExportAsync performs the export, and progress is published through the Progress
 * event instead of a reporter argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.LanguageManagement;

namespace Domain.Core.ImportExport;

public interface IExportService
{
    event EventHandler<ProgressEventArgs> Progress;

    Task<ExportResult> ExportAsync(ExportParams exportParams, CancellationToken cancellationToken = default);
}
