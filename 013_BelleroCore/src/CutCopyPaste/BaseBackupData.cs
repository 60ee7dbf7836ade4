using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.CutCopyPaste
{
    /// <summary>
    /// Backup that can put models back through its service, either from models held in memory or
    /// from serialized data.
    /// </summary>
    public class BaseBackupData<TModel, TService> : PropertyObjectBackupData, IModelBackup
        where TModel : PropertyObject
        where TService : class, IServiceBase
    {
        private readonly TService _service;
        public sealed override ObjectType ObjectType { get; set; }

        /// <summary>
        /// Holds a collection of <see cref="TModel"/> models. This member
        /// should only be set when you need to Add Back the item.
        /// </summary>
        public IList<TModel> Models { get; private set; }

        /// <summary>
        /// Nothing is checked here; a null service fails only when it is first used.
        /// </summary>
        public BaseBackupData(TService service, IList<TModel> models, ObjectType type)
        {
            _service = service;
            Models = models;
            ObjectType = type;
        }

        /// <summary>
        /// Holds misc. info
        /// </summary>
        public override Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// If invoked when <see cref="Models"/> has already been set the <see cref="Ids"/> will be ignored.
        /// If invoked when <see cref="Models"/> = null, then you need to make sure metadata has been set.
        /// </summary>
        public async Task<ChangeInfoCollection> AddRangeAsync(BackupProvider backupProvider, CancellationToken cancellationToken = default)
        {
            // In-memory models are added once and then cleared, so a second call reads from the
            // backup provider instead.
            if (Models != null)
            {
                var changeInfoCollection = await AddImpl(Models, cancellationToken).ConfigureAwait(true);
                Models = null;
                return changeInfoCollection;
            }

            // The provider is needed only when there are no models held in memory.
            if (backupProvider == null)
            {
                throw new ArgumentNullException(nameof(backupProvider));
            }
            var modelList = new List<TModel>();
            // All models are collected before adding, so the service receives a single range.
            await foreach (var model in backupProvider.DeserializePropertyObjectsAsync<TModel>(cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(true))
            {
                modelList.Add(model);
            }
            return await AddImpl(modelList, cancellationToken).ConfigureAwait(true);
        }

        private Task<ChangeInfoCollection> AddImpl(IList<TModel> models, CancellationToken cancellationToken = default)
            => _service.AddRangeAsync(models, null, cancellationToken);

        public async Task<ChangeInfoCollection> DeleteAsync(BackupProvider backupProvider, CancellationToken cancellationToken = default)
        {
            // A backup is written before deleting, so the removed items can be restored later.
            await backupProvider.CreateBackup().ConfigureAwait(true);
            return await _service.DeleteByIdsAsync<TModel>(Ids, null, cancellationToken).ConfigureAwait(true);
        }

        /// <summary>
        /// Reads the current state of the listed ids; the files' own note says ids missing by then
        /// are skipped.
        /// </summary>
        public override IAsyncEnumerable<PropertyObject> GetPropertyObjectsAsync(CancellationToken cancellationToken = default)
        {
            return _service.GetByIdsAsync<TModel>(Ids, GetOptions.Backup(), cancellationToken);
        }

    }
}
