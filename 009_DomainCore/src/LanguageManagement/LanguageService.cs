/*
 * Manages language tables and language texts. Most public methods create a fresh typed repository
 * on each call and pass the work straight to it. AddOrUpdateTextAsync looks up the stored unique
 * id for the text's numeric id and then chooses between an add and an update. The add-validation
 * override checks a count limit for each model type, using the user-defined limit when one exists
 * and a built-in default otherwise. Import and export hand the work to importer and exporter
 * objects that are created for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Bellero.Shared.Extensions;
using Bellero.Shared;
using static Domain.Core.LanguageManagement.LanguageUtilityConstants;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageService : VirtualizedServiceBase, ILanguageService
    {
        public LanguageService(StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(storeInfo, new LanguageRepositoryFactory(serviceDependencies.ServiceProvider), serviceDependencies)
        {
            // This check runs only after the base constructor has already received storeInfo, so
            // the base constructor still sees a null value before this throws.
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }
        }

        public Task<LanguageText> GetByIdAsync(long id,
            CancellationToken cancellationToken = default)
        {
            var repository = this.CreateRepository<LanguageText>().Cast<LanguageTextRepository>();
            // Reuses the multi-id query with a one-element array, and yields the default value
            // when no row has this id.
            return repository.GetByIdsAsync(new[] { id }, cancellationToken).FirstOrDefaultAsync(cancellationToken).AsTask();
        }

        public Task<ChangeInfoCollection> AddOrUpdateTextAsync(LanguageText text, CancellationToken cancellationToken = default)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // The argument is checked in a non-async method so that a null text throws at once
            // instead of being stored inside the returned task.
            return AddOrUpdateTextCoreAsync(text, cancellationToken);
        }

        private async Task<ChangeInfoCollection> AddOrUpdateTextCoreAsync(LanguageText text, CancellationToken cancellationToken)
        {
            Expression<Func<LanguageText, bool>> predicate = l => l.Id == text.Id;
            // Only the UniqueId column is read. FirstOrDefaultAsync yields Guid.Empty when no
            // stored text has this Id, so that value is read as "not yet stored".
            Guid currentUniqId = await this.GetByFilterAsync<LanguageText, Guid>(predicate, l => l.UniqueId, cancellationToken)
                                           .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            // Example: for text.Id 42 with no stored row, the add path runs. If row 42 exists, its
            // stored UniqueId replaces whatever the caller set, so the update targets that
            // existing record.
            if (currentUniqId == Guid.Empty)
            {
                return await AddAsync(text, AddOperationOptions.CreateDefault(), cancellationToken).ConfigureAwait(false);
            }
            else
            {
                text.UniqueId = currentUniqId;
                return await UpdateAsync(text, AddOperationOptions.CreateDefault(), cancellationToken).ConfigureAwait(false);
            }
        }

        public Task<ICollection<int>> GetUsedFontsAsync(CancellationToken cancellationToken = default)
        {
            var repo = this.CreateRepository<LanguageTable>().Cast<LanguageTableRepository>();
            return repo.GetUsedFontsAsync(cancellationToken);
        }

        public IAsyncEnumerable<LanguageTextInfo> GetLanguageTextsForTableAsync(
            Expression<Func<LanguageTextInfo, bool>> predicate,
            Guid? tableId = null,
            CancellationToken cancellationToken = default)
        {
            var repo = this.CreateRepository<LanguageText>().Cast<LanguageTextRepository>();
            return repo.GetLanguageTextsForTableAsync(predicate, tableId, cancellationToken);
        }

        public IAsyncEnumerable<LanguageText> GetLanguageTextByIdsAsync(ICollection<long> ids,
            CancellationToken cancellationToken = default)
        {
            var repo = this.CreateRepository<LanguageText>().Cast<LanguageTextRepository>();
            return repo.GetByIdsAsync(ids, cancellationToken);
        }

        public Task SetDefaultTableAsync(long id, CancellationToken cancellationToken = default)
        {
            var repo = this.CreateRepository<LanguageTable>().Cast<LanguageTableRepository>();
            return repo.SetDefaultTableAsync(id, cancellationToken);
        }

        public Task<long> GetDefaultTableIdAsync(CancellationToken cancellationToken = default)
        {
            var repo = this.CreateRepository<LanguageTable>().Cast<LanguageTableRepository>();
            return repo.GetDefaultTableIdAsync(cancellationToken);
        }

        protected override async Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models,
            AddOperationOptions operationOptions)
        {
            // Null options count as not ignoring limits, so the check still runs.
            if (operationOptions?.IgnoreLimits ?? false)
            {
                return;
            }

            // This counts all models of this type that are already stored, not just those in the
            // current batch.
            int currentModelsCount = await GetAllCountAsync<TModel>().ConfigureAwait(false);

            Type type = typeof(TModel);
            string key;
            int limit;
            if (type == typeof(LanguageTable))
            {
                key = "APPLICATION_LIMIT_TABLE";
                limit = GetMaxTableLimit();
            }
            else if (type == typeof(LanguageText))
            {
                key = "APPLICATION_LIMIT_TABLE_ITEM";
                limit = GetMaxTextLimit();
            }
            else
            {
                // Only LanguageTable and LanguageText have limits here; any other model type fails
                // instead of being added without a check.
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(type));
            }

            // Example: with a limit of 100 and 98 stored, adding 2 gives 100 and passes, while
            // adding 3 gives 101 and throws with the matching limit key.
            if (currentModelsCount + models.Count > limit)
            {
                throw Exceptions.ApplicationLimitExceeded(key, limit);
            }
        }

        private int GetMaxTableLimit()
        {
            // Falls back to DefaultTableLimit when UserDefinedLimits is null; GetMaxTextLimit
            // works the same way with DefaultTextLimit.
            return ServiceDependencies.Limits.UserDefinedLimits?.LanguageTables ?? DefaultTableLimit;
        }

        private int GetMaxTextLimit()
        {
            return ServiceDependencies.Limits.UserDefinedLimits?.LanguageItems ?? DefaultTextLimit;
        }

        public Task<ImportResult> Import(ImportParams importParams, CancellationToken cancellationToken = default)
        {
            // The importer is resolved through the service provider, so its dependencies come from
            // there and not from this service.
            return ServiceDependencies.ServiceProvider.CreateInstance<LanguageImporter>().ImportAsync(importParams, cancellationToken);
        }

        public Task<ExportResult> Export(ExportParams exportParams, ProgressReporter progressReporter, CancellationToken cancellationToken = default)
        {
            // The exporter receives this service itself, so it reads the data through the same
            // store and limits.
            var importer = new LanguageExporter(this, ServiceDependencies.AppEnvService);
            return importer.ExportAsync(exportParams, progressReporter, cancellationToken);
        }
    }
}
