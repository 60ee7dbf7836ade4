/*
 * Applies resource value changes for many objects at once, keeping one image backup per object id.
 * For each id, the old and new values are read from two collections. UpdateResourceCoreAsync then
 * adds, swaps or removes resources through IResourceProviderService. CreateBackupAsync replaces
 * that id's backup just before an old image is removed, so a later change can bring the image file
 * back from disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Shared.Extensions;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.TabManagement;
using Caliburn.Micro;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public class MultiResourceValueChangeCommandManager
    {
        private readonly IResourceProviderService _resourceProviderService;
        /// <summary>
        /// Keyed by object id, with at most one BackupProvider per id. Only image values create
        /// entries. An entry is replaced on each new image backup and stays for the life of the
        /// manager.
        /// </summary>
        private readonly IDictionary<System.Guid, BackupProvider> _backupProviders = new Dictionary<System.Guid, BackupProvider>();

        public MultiResourceValueChangeCommandManager(IResourceProviderService resourceProviderService)
        {
            _resourceProviderService = resourceProviderService ?? throw new System.ArgumentNullException(nameof(resourceProviderService));
        }

        /// <summary>
        /// Arguments are checked in this non-async wrapper, so a null argument throws immediately
        /// instead of faulting the returned task.
        /// </summary>
        public Task UpdateResourcesAsync([NotNull] IList<System.Guid> objectIds, [NotNull] UndoRedoValueCollection oldValues, [NotNull] UndoRedoValueCollection newValues)
        {
            if (objectIds is null)
            {
                throw new System.ArgumentNullException(nameof(objectIds));
            }

            if (oldValues is null)
            {
                throw new System.ArgumentNullException(nameof(oldValues));
            }

            if (newValues is null)
            {
                throw new System.ArgumentNullException(nameof(newValues));
            }

            return UpdateResourcesCoreAsync(objectIds, oldValues, newValues);
        }

        private async Task UpdateResourcesCoreAsync(IList<System.Guid> objectIds, UndoRedoValueCollection oldValues, UndoRedoValueCollection newValues)
        {
            // Ids are handled one after another, each awaited before the next, so the backup and
            // add/remove for one id finish before the next id starts.
            foreach (var objectId in objectIds)
            {
                ResourceValue oldResourceValue = oldValues.GetValue(objectId) as ResourceValue;
                ResourceValue newResourceValue = newValues.GetValue(objectId) as ResourceValue;
                // When the old value is not a ResourceValue but the new one is a static number,
                // the old raw value is read as an int. For example, an old value of 5 becomes a
                // StaticNumber ResourceValue built from the converted text of 5, so it can be
                // removed. If conversion fails, the old value stays null and the change is handled
                // as a pure add.
                if (oldResourceValue is null && newResourceValue != null && newResourceValue.Type == ResourceType.StaticNumber)
                {
                    int? numberId = PrimitiveValueConverter.TryConvertToNumber<int>(oldValues.GetValue(objectId));
                    if (numberId.HasValue)
                    {
                        var s = PrimitiveValueConverter.ConvertToString(numberId);
                        oldResourceValue = new ResourceValue(s, s, ResourceType.StaticNumber);
                    }
                }

                await UpdateResourceCoreAsync(objectId, oldResourceValue, newResourceValue).ConfigureAwait(false);
            }
        }

        private async Task UpdateResourceCoreAsync(System.Guid objectId, ResourceValue oldResourceValue, ResourceValue newResourceValue)
        {
            // Both values are present. When the id already has a backup, the new resource's file
            // is restored from the backup folder before CreateBackupAsync runs. That order matters
            // because CreateBackupAsync cleans up, and so deletes, the existing folder.
            if (oldResourceValue is not null && newResourceValue is not null)
            {
                BackupProvider backupProvider = _backupProviders.GetValueOrDefault(objectId);
                if (backupProvider != null)
                {
                    // The cast holds because CreateBackupAsync only ever stores providers built
                    // from ResourceBackupData.
                    var resourceBackupData = (ResourceBackupData)backupProvider.BackupData;
                    _resourceProviderService.AddFile(Path.Combine(backupProvider.BackupFolderPath, resourceBackupData.FileName), newResourceValue.DisplayValue);

                    await CreateBackupAsync(objectId, oldResourceValue).ConfigureAwait(true);
                    _resourceProviderService.RemoveResource(oldResourceValue);
                }
                else
                {
                    // No earlier backup exists, so the old resource is backed up and removed
                    // first, and only then is the new one added.
                    await CreateBackupAsync(objectId, oldResourceValue).ConfigureAwait(true);
                    _resourceProviderService.RemoveResource(oldResourceValue);
                    _resourceProviderService.AddResource(newResourceValue);
                }
            }
            else if (newResourceValue is not null)
            {
                BackupProvider backupProvider = _backupProviders.GetValueOrDefault(objectId);
                if (backupProvider != null)
                {
                    var resourceBackupData = (ResourceBackupData)backupProvider.BackupData;
                    _resourceProviderService.AddFile(Path.Combine(backupProvider.BackupFolderPath, resourceBackupData.FileName), newResourceValue.DisplayValue);
                }
                else
                {
                    _resourceProviderService.AddResource(newResourceValue);
                }
            }
            else if (oldResourceValue is not null)
            {
                // Only an old value: back it up while its file still exists, then remove it.
                await CreateBackupAsync(objectId, oldResourceValue).ConfigureAwait(true);
                _resourceProviderService.RemoveResource(oldResourceValue);
            }
        }

        private async Task CreateBackupAsync(System.Guid objectId, ResourceValue resourceValue)
        {
            // Non-image values are never backed up, and the id's existing backup is left as it is.
            if (resourceValue.Type != ResourceType.Image)
            {
                return;
            }

            BackupProvider backupProvider = _backupProviders.GetValueOrDefault(objectId);
            backupProvider?.CleanUp();

            // The name is a new GUID plus the old file's extension. For example, "logo.png" gives
            // "<guid>.png".
            var fileName = System.Guid.NewGuid() + System.IO.Path.GetExtension(resourceValue.DisplayValue);

            backupProvider = new BackupProvider(new ResourceBackupData(resourceValue, fileName, _resourceProviderService));
            _backupProviders[objectId] = backupProvider;
            await backupProvider.CreateBackup().ConfigureAwait(false);
        }
    }
}
