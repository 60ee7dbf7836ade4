/*
 * Declares the language-text service. It covers paged access, import and export, the default
 * table, lookups by id, adding or updating a text, filtered streaming, and the fonts in use.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using static Domain.Core.LanguageManagement.LanguageUtilityConstants;

namespace Domain.Core.LanguageManagement;

public interface ILanguageService : IServiceBase, IPagedDataProviderService
{
    Task<ImportResult> Import(ImportParams importParams, CancellationToken cancellationToken = default);

    Task<ExportResult> Export(ExportParams exportParams, ProgressReporter progressReporter, CancellationToken cancellationToken = default);

    /// <summary>
    /// The default table is addressed by a long id, while GetLanguageTextsForTableAsync takes an
    /// optional Guid.
    /// </summary>
    Task SetDefaultTableAsync(long id, CancellationToken cancellationToken = default);

    Task<long> GetDefaultTableIdAsync(CancellationToken cancellationToken = default);

    Task<LanguageText> GetByIdAsync(long id, CancellationToken cancellationToken = default);

    Task<ChangeInfoCollection> AddOrUpdateTextAsync(LanguageText text, CancellationToken cancellationToken = default);

    /// <summary>
    /// The predicate is an expression tree, so an implementation can translate it instead of
    /// running it.
    /// </summary>
    IAsyncEnumerable<LanguageTextInfo> GetLanguageTextsForTableAsync(Expression<Func<LanguageTextInfo, bool>> predicate, Guid? tableId = null, CancellationToken cancellationToken = default);

    IAsyncEnumerable<LanguageText> GetLanguageTextByIdsAsync(ICollection<long> ids, CancellationToken cancellationToken = default);

    Task<ICollection<int>> GetUsedFontsAsync(CancellationToken cancellationToken = default);
}
