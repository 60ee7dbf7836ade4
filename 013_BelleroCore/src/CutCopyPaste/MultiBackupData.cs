/*
 * Groups several model backups so they can be re-added or deleted in one call. AddBackup wraps
 * each BaseBackupData in a BackupProvider, and AddRangeAsync and DeleteRangeAsync walk the
 * providers in list order, awaiting each before the next. Each method returns the
 * ChangeInfoCollection of every backup, keyed by that backup.
 */
using Bellero.Core.UndoRedo;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.CutCopyPaste
{
    public class MultiBackupData
    {
        public MultiBackupData()
        {
            Backups = new List<BackupProvider>();
        }

        public IList<BackupProvider> Backups { get; }

        public void AddBackup<TModel, TService>(BaseBackupData<TModel, TService> backup)
        where TModel : PropertyObject
        where TService : class, IServiceBase
        {
            Backups.Add(new BackupProvider(backup));
        }

        public async Task<IDictionary<IModelBackup, ChangeInfoCollection>> AddRangeAsync(CancellationToken cancellationToken = default)
        {
            var results = new Dictionary<IModelBackup, ChangeInfoCollection>(Backups.Count);
            foreach (var b in Backups)
            {
                var backup = (IModelBackup)b.BackupData;
                // The provider itself is passed in, so a backup whose Models is null deserializes
                // its models from it. An exception stops the loop and propagates, and the results
                // gathered so far are not returned.
                results[backup] = await backup.AddRangeAsync(b, cancellationToken).ConfigureAwait(true);
            }

            return results;
        }

        public async Task<IDictionary<IModelBackup, ChangeInfoCollection>> DeleteRangeAsync(CancellationToken cancellationToken = default)
        {
            var results = new Dictionary<IModelBackup, ChangeInfoCollection>(Backups.Count);
            foreach (var b in Backups)
            {
                var backup = (IModelBackup)b.BackupData;
                // DeleteAsync creates a backup through the provider before deleting the models by
                // Ids.
                results[backup] = await backup.DeleteAsync(b, cancellationToken).ConfigureAwait(true);
            }

            return results;
        }
    }
}
