/*
 * Single-object counterpart of the multi-object manager. It applies one old/new resource value
 * change and keeps at most one image backup, with its file name, in fields. When both values are
 * present, it places the new resource first, restored from the backup if one exists, and then
 * backs up and removes the old one. A pure add restores or adds the new resource, and a pure
 * remove backs up and then removes the old one.
 */
using System.IO;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public class ResourceValueChangeCommandManager
    {
        private readonly IResourceProviderService _resourceProviderService;

        /// <summary>
        /// Set only together with _backupProvider in CreateBackupAsync, so after the first image
        /// backup both are non-null.
        /// </summary>
        private string _backupFileName;
        private BackupProvider _backupProvider;

        public ResourceValueChangeCommandManager(IResourceProviderService resourceProviderService)
        {
            _resourceProviderService = resourceProviderService ?? throw new System.ArgumentNullException(nameof(resourceProviderService));
        }

        public async Task UpdateResourceAsync(object oldValue, object newValue)
        {
            ResourceValue oldResourceValue = oldValue as ResourceValue;
            ResourceValue newResourceValue = newValue as ResourceValue;
            // Same numeric fallback as the multi-object manager: an int-convertible old value
            // becomes a StaticNumber ResourceValue so it can be removed.
            if (oldResourceValue is null && newResourceValue != null && newResourceValue.Type == ResourceType.StaticNumber)
            {
                int? numberId = PrimitiveValueConverter.TryConvertToNumber<int>(oldValue);
                if (numberId.HasValue)
                {
                    var s = PrimitiveValueConverter.ConvertToString(numberId);
                    oldResourceValue = new ResourceValue(s, s, ResourceType.StaticNumber);
                }
            }

            // The new resource is placed before CreateBackupAsync runs, because that call cleans
            // up the current backup folder that AddFile may be reading from.
            if (oldResourceValue is not null && newResourceValue is not null)
            {
                if (_backupProvider != null && _backupFileName != null)
                {
                    _resourceProviderService.AddFile(Path.Combine(_backupProvider.BackupFolderPath, _backupFileName), newResourceValue.DisplayValue);
                }
                else
                {
                    _resourceProviderService.AddResource(newResourceValue);
                }

                await CreateBackupAsync(oldResourceValue).ConfigureAwait(true);
                _resourceProviderService.RemoveResource(oldResourceValue);
            }
            else if (newResourceValue is not null)
            {
                if (_backupProvider != null && _backupFileName != null)
                {
                    _resourceProviderService.AddFile(Path.Combine(_backupProvider.BackupFolderPath, _backupFileName), newResourceValue.DisplayValue);
                }
                else
                {
                    _resourceProviderService.AddResource(newResourceValue);
                }
            }
            else if (oldResourceValue is not null)
            {
                // Back up first, so the image file still exists when it is copied.
                await CreateBackupAsync(oldResourceValue).ConfigureAwait(true);
                _resourceProviderService.RemoveResource(oldResourceValue);
            }
        }

        private async Task CreateBackupAsync(ResourceValue resourceValue)
        {
            // Only images are backed up. For any other type, both fields keep their previous
            // values.
            if (resourceValue.Type == ResourceType.Image)
            {
                // The previous backup folder is deleted and replaced, so only the most recent
                // removed image can be restored.
                _backupProvider?.CleanUp();
                _backupFileName = System.Guid.NewGuid() + System.IO.Path.GetExtension(resourceValue.DisplayValue);

                _backupProvider = new BackupProvider(new ResourceBackupData(resourceValue, _backupFileName, _resourceProviderService));
                await _backupProvider.CreateBackup().ConfigureAwait(true);
            }
        }
    }
}
