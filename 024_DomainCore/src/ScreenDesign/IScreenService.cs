/*
 * Works on one screen, identified by ScreenId. It loads the screen with or without open options,
 * saves it, applies patches, changes a layout type, and reports property changes, additions and
 * deletions, most of them returning a ChangeInfoCollection. Objects inside the screen are found by
 * unique id or by name, singly or in batches.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    public interface IScreenService
    {
        Guid ScreenId { get; }

        Task<PropertyObject> GetScreenAsync(CancellationToken cancellationToken = default);

        Task<PropertyObject> GetScreenAsync(ScreenOpenOptions options,CancellationToken cancellationToken = default);

        Task<bool> SaveAsync(ScreenSaveOptions options = null, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> ApplyPatchesAsync(
            ICollection<IPatch<PropertyObject>> patches, CancellationToken cancellationToken = default);

        Task<GraphicObject> ChangeLayoutTypeAsync(Guid objectId, LayoutType layoutType,
            GraphicObject backup, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> NotifyPropertyChangeAsync(ICollection<PropertyObject> models,
            ICollection<string> propertyFullNames, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> NotifyAddRangeAsync(ICollection<PropertyObject> graphicObjects,
            NotifyAddRangeOptions options = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the backup objects, the target object ids and the property names as three separate
        /// lists; restore options default to null.
        /// </summary>
        Task<ChangeInfoCollection> RestoreBackupAsync(IList<PropertyObject> backup,
            IList<Guid> targetObjectIds,
            IList<string> propertiesToRestore,
            PropertyObjectRestoreOptions restoreOptions = null, CancellationToken cancellationToken = default);

        Task<ChangeInfoCollection> NotifyDeleteRangeAsync(ICollection<PropertyObject> graphicObjects,
            CancellationToken cancellationToken = default);

        Task<PropertyObject> GetPropertyObjectAsync(Guid uniqueId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Batch lookups return dictionaries keyed by the lookup value: unique id here, object name
        /// in the string overload.
        /// </summary>
        Task<IDictionary<Guid, PropertyObject>> GetPropertyObjectsAsync(ICollection<Guid> uniqueIds,
            CancellationToken cancellationToken = default);

        Task<PropertyObject> GetPropertyObjectAsync(string objectName, CancellationToken cancellationToken = default);

        Task<IDictionary<string, PropertyObject>> GetPropertyObjectsAsync(ICollection<string> objectNames,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The only member that takes no parameters and no cancellation token.
        /// </summary>
        Task NotifyChangesAsync();
    }
}
