/*
 * Answers whether a project, compound object, screen or object type has changes of a given
 * ChangeTrackingType, which defaults to UnsavedChanges. Tracking can be discarded for one tracking
 * type, for a store, or all at once. Publishing and recording changes are internal members.
 */
using System;

namespace Domain.Core.Common
{
    public interface IDataChangeTracker
    {
        bool IsProjectChanged(Guid projectId, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges);
        bool IsCompoundObjectChanged(Guid compoundObjectId, bool isAco, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges);
        bool IsScreenChanged(Guid screenId, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges);
        bool IsObjectTypeChanged(ObjectType objectType, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges);
        /// <summary>
        /// ChangeType aliases share values, so passing ChangeType.Update here is the same argument
        /// as PropertyChange.
        /// </summary>
        bool IsObjectTypeChanged(ObjectType objectType, ChangeType changeType, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges);
        internal void PublishAndTrackChanges(ChangeInfoCollection changes);
        internal void TrackChanges(ObjectType objectType, StoreInfo storeInfo); // use in Copy & Paste
        void DiscardAllTracking(StoreInfo storeInfo);
        void DiscardChangeTracking(StoreInfo storeInfo, ChangeTrackingType changeTrackingType);
        void DiscardStoreChangeTracking(StoreInfo storeInfo);
    }
}
