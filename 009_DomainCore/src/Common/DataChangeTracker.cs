/*
 * Keeps seven independent records of which stores, screens and object types have changed, so
 * callers can ask whether a project, compound object, screen or object type changed since a given
 * record was last cleared. Changes come in through TrackChanges or PublishAndTrackChanges. Both
 * copy the same change into every record, and PublishAndTrackChanges then publishes an
 * ObjectModifiedEventArgs through the event manager. Queries pick one record by
 * ChangeTrackingType, defaulting to UnsavedChanges. The Discard methods clear a store's entries
 * from one record or from all of them. Each record keys its data by the pair of store id and store
 * type and guards each of its three collections with its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common
{
    /// <summary>
    /// Handles tracking changes for store data
    /// </summary>
    public class DataChangeTracker : IDataChangeTracker
    {
        /// <summary>
        /// Used only by PublishAndTrackChanges, after the change has been recorded; the constructor
        /// rejects null so that call cannot fail on a missing manager.
        /// </summary>
        private readonly IEventManager _eventManager;
        /// <summary>
        /// There is one independent record per ChangeTrackingType. Changes are written to all of
        /// them at once, but each can be discarded on its own, so a download, simulation or code
        /// generation can reset its view without losing unsaved edits.
        /// </summary>
        private readonly TrackingData _unsavedChangesTrackingData = new TrackingData();
        private readonly TrackingData _simulationTrackingData = new TrackingData();
        private readonly TrackingData _downloadTrackingData = new TrackingData();
        private readonly TrackingData _drvCodeChangesTrackingData = new TrackingData();
        private readonly TrackingData _drvConfigChangesTrackingData = new TrackingData();
        private readonly TrackingData _screenPropertyChangesTrackingData = new TrackingData();
        private readonly TrackingData _screenScriptChangesTrackingData = new TrackingData();

        public DataChangeTracker(IEventManager eventManager)
        {
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        /// <summary>
        /// A project is looked up as the store keyed by its id and ProjectStoreType; the same Guid
        /// under another store type counts as a different store.
        /// </summary>
        public bool IsProjectChanged(Guid projectId, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges)
        {
            return GetTrackingData(changeTrackingType).IsStoreChanged(projectId, StoreType.ProjectStoreType);
        }

        /// <summary>
        /// Maps the enum to its record; a value outside the seven cases, such as a cast integer,
        /// throws ArgumentOutOfRangeException rather than falling back to a default record.
        /// </summary>
        private TrackingData GetTrackingData(ChangeTrackingType changeTrackingType)
        {
            switch (changeTrackingType)
            {
                case ChangeTrackingType.UnsavedChanges:
                    return _unsavedChangesTrackingData;
                case ChangeTrackingType.Simulation:
                    return _simulationTrackingData;
                case ChangeTrackingType.Download:
                    return _downloadTrackingData;
                case ChangeTrackingType.DrvCodeChanges:
                    return _drvCodeChangesTrackingData;
                case ChangeTrackingType.DrvConfigChanges:
                    return _drvConfigChangesTrackingData;
                case ChangeTrackingType.ScreenPropertyChanges:
                    return _screenPropertyChangesTrackingData;
                case ChangeTrackingType.ScreenScriptChanges:
                    return _screenScriptChangesTrackingData;
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeTrackingType), changeTrackingType, null);
            }
        }

        /// <summary>
        /// isAco chooses the store type to look up: true checks the id under
        /// AdditionalCollectionsStoreType, false under AssessmentStoreType, so a wrong flag answers
        /// false even when the other store changed.
        /// </summary>
        public bool IsCompoundObjectChanged(Guid compoundObjectId, bool isAco, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges)
        {
            return GetTrackingData(changeTrackingType).IsStoreChanged(compoundObjectId,
                                                                      isAco
                                                                          ? StoreType.AdditionalCollectionsStoreType
                                                                          : StoreType.AssessmentStoreType);
        }

        /// <summary>
        /// True only if the chosen record saw a change that carried this screen id for the same
        /// store id and store type.
        /// </summary>
        public bool IsScreenChanged(Guid screenId, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }
            return GetTrackingData(changeTrackingType).IsScreenChanged(screenId, storeInfo);
        }

        /// <summary>
        /// Matches the object type under any ChangeType: a store holding (T, Update) answers true
        /// here for T.
        /// </summary>
        public bool IsObjectTypeChanged(ObjectType objectType, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return GetTrackingData(changeTrackingType).IsObjectTypeChanged(objectType, storeInfo);
        }

        /// <summary>
        /// Needs the exact pair: with only (T, Update) recorded, asking for T with another
        /// ChangeType returns false.
        /// </summary>
        public bool IsObjectTypeChanged(ObjectType objectType, ChangeType changeType, StoreInfo storeInfo, ChangeTrackingType changeTrackingType = ChangeTrackingType.UnsavedChanges)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            return GetTrackingData(changeTrackingType).IsObjectTypeChanged(objectType, changeType, storeInfo);
        }

        /// <summary>
        /// Every change is written to all records. Adding a new ChangeTrackingType needs a
        /// new record here, in PublishAndTrackChanges, in GetTrackingData and in
        /// DiscardChangeTracking.
        /// </summary>
        void IDataChangeTracker.TrackChanges(ObjectType objectType, StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            // All seven records get the same entry, marked as ChangeType.Update, so discarding one
            // record later leaves the others still reporting it.
            _unsavedChangesTrackingData.TrackChanges(objectType, storeInfo);
            _simulationTrackingData.TrackChanges(objectType, storeInfo);
            _downloadTrackingData.TrackChanges(objectType, storeInfo);
            _drvCodeChangesTrackingData.TrackChanges(objectType, storeInfo);
            _drvConfigChangesTrackingData.TrackChanges(objectType, storeInfo);
            _screenPropertyChangesTrackingData.TrackChanges(objectType, storeInfo);
            _screenScriptChangesTrackingData.TrackChanges(objectType, storeInfo);
        }

        /// <summary>
        /// Implemented explicitly, like TrackChanges, so it is reachable only through an
        /// IDataChangeTracker reference, not through a DataChangeTracker variable.
        /// </summary>
        void IDataChangeTracker.PublishAndTrackChanges(ChangeInfoCollection changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            // TrackingData keys every entry by StoreInfo's id and type, so a missing StoreInfo is
            // rejected here before any record is touched.
            if (changes.StoreInfo == null)
            {
                throw new ArgumentException("StoreInfo must be set before publishing the changes.", nameof(changes));
            }

            // Recording happens before publishing, so a handler of ObjectModifiedEventArgs that
            // queries this tracker already sees the change as recorded.
            _unsavedChangesTrackingData.TrackChanges(changes);
            _simulationTrackingData.TrackChanges(changes);
            _downloadTrackingData.TrackChanges(changes);
            _drvCodeChangesTrackingData.TrackChanges(changes);
            _drvConfigChangesTrackingData.TrackChanges(changes);
            _screenPropertyChangesTrackingData.TrackChanges(changes);
            _screenScriptChangesTrackingData.TrackChanges(changes);

            // The event carries the same collection instance that was just recorded.
            var eventArgs = new ObjectModifiedEventArgs() { ChangeInfo = changes };
            _eventManager.Publish(eventArgs);
        }

        /// <summary>
        /// Clears the store from every record, unsaved changes included, so afterwards every query
        /// for this store answers false until new changes arrive.
        /// </summary>
        public void DiscardAllTracking(StoreInfo storeInfo)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            _simulationTrackingData.DiscardAllTracking(storeInfo);
            _downloadTrackingData.DiscardAllTracking(storeInfo);
            _drvCodeChangesTrackingData.DiscardAllTracking(storeInfo);
            _drvConfigChangesTrackingData.DiscardAllTracking(storeInfo);
            _screenPropertyChangesTrackingData.DiscardAllTracking(storeInfo);
            _screenScriptChangesTrackingData.DiscardAllTracking(storeInfo);
            _unsavedChangesTrackingData.DiscardAllTracking(storeInfo);
        }

        /// <summary>
        /// Clears one record only; for example, discarding Download after a download leaves
        /// UnsavedChanges still reporting the store as changed until it is discarded in turn.
        /// </summary>
        public void DiscardChangeTracking(StoreInfo storeInfo, ChangeTrackingType changeTrackingType)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            switch (changeTrackingType)
            {
                case ChangeTrackingType.Simulation:
                    {
                        _simulationTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.Download:
                    {
                        _downloadTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.UnsavedChanges:
                    {
                        _unsavedChangesTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.DrvCodeChanges:
                    {
                        _drvCodeChangesTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.DrvConfigChanges:
                    {
                        _drvConfigChangesTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.ScreenPropertyChanges:
                    {
                        _screenPropertyChangesTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                case ChangeTrackingType.ScreenScriptChanges:
                    {
                        _screenScriptChangesTrackingData.DiscardAllTracking(storeInfo);
                        break;
                    }
                // Same cases as GetTrackingData; a value outside them throws after the null check,
                // with nothing discarded.
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeTrackingType), changeTrackingType, "Not a valid change tracking type");
            }
        }

        /// <summary>
        /// Clears only the unsaved-changes record, like DiscardChangeTracking with UnsavedChanges
        /// but without the null check on storeInfo at this level.
        /// </summary>
        public void DiscardStoreChangeTracking(StoreInfo storeInfo)
        {
            _unsavedChangesTrackingData.DiscardAllTracking(storeInfo);
        }

        /// <summary>
        /// One record: which stores changed, which screen ids changed per store, and which pairs of
        /// object type and change type changed per store, all keyed by store id and store type.
        /// </summary>
        private sealed class TrackingData
        {
            /// <summary>
            /// Store keys that had any change; this is what IsStoreChanged reads, independent of
            /// the two maps.
            /// </summary>
            private readonly HashSet<(Guid StoreId, StoreType)> _modifiedStores = new HashSet<(Guid StoreId, StoreType)>();

            /// <summary>
            /// Per store, the screen ids named by a ChangeInfoCollection's ScreenUniqueId; the
            /// factory gives each store a HashSet, so a screen changed twice is held once.
            /// </summary>
            private readonly MultiValueDictionary<(Guid StoreId, StoreType), Guid> _modifiedScreenIdMap =
                new MultiValueDictionary<(Guid StoreId, StoreType), Guid>(() => new HashSet<Guid>());

            /// <summary>
            /// Per store, each object type with the kind of change it received; one object type may
            /// appear several times with different ChangeTypes.
            /// </summary>
            private readonly MultiValueDictionary<(Guid storeId, StoreType storeType), (ObjectType objectType, ChangeType changeType)> _modifiedObjectTypeMap =
                new MultiValueDictionary<(Guid StoreId, StoreType), (ObjectType objectType, ChangeType changeType)>(() => new HashSet<(ObjectType, ChangeType)>());

            public void TrackChanges(ChangeInfoCollection changes)
            {
                // Each collection has its own lock and none is held across the others, so a reader
                // running between these steps can see the store marked changed before its screen
                // or object entries appear.
                lock (_modifiedStores)
                {
                    _modifiedStores.Add((changes.StoreInfo.StoreId, changes.StoreInfo.StoreType));
                }

                // A change without a screen id leaves the screen map untouched, so IsScreenChanged
                // stays false for it.
                if (changes.ScreenUniqueId.HasValue)
                {
                    UpdateScreenChanges(changes.ScreenUniqueId.Value, changes.StoreInfo);
                }

                UpdateObjectChanges(changes);
            }

            /// <summary>
            /// Only the store set and the object type map are written; no screen id is recorded on
            /// this path.
            /// </summary>
            public void TrackChanges(ObjectType objectType, StoreInfo storeInfo)
            {
                lock (_modifiedStores)
                {
                    _modifiedStores.Add((storeInfo.StoreId, storeInfo.StoreType));
                }

                lock (_modifiedObjectTypeMap)
                {
                    _modifiedObjectTypeMap.Add((storeInfo.StoreId, storeInfo.StoreType), (objectType, ChangeType.Update));
                }
            }

            private void UpdateObjectChanges(ChangeInfoCollection changes)
            {
                lock (_modifiedObjectTypeMap)
                {
                    // The collection enumerates groups keyed by ChangeType; every changed object
                    // in a group adds its object type paired with that group's key, so two objects
                    // of type T in one group leave a single pair in the set.
                    foreach (var keyValue in changes)
                    {
                        foreach (var changedObject in keyValue.Value)
                        {
                            _modifiedObjectTypeMap.Add((changes.StoreInfo.StoreId, changes.StoreInfo.StoreType), (changedObject.ObjectType, keyValue.Key));
                        }
                    }
                }
            }

            private void UpdateScreenChanges(Guid screenUniqueId, StoreInfo storeInfo)
            {
                lock (_modifiedScreenIdMap)
                {
                    _modifiedScreenIdMap.Add((storeInfo.StoreId, storeInfo.StoreType), screenUniqueId);
                }
            }

            public bool IsStoreChanged(Guid storeId, StoreType type)
            {
                lock (_modifiedStores)
                {
                    return _modifiedStores.Contains((storeId, type));
                }
            }

            public bool IsScreenChanged(Guid screenId, StoreInfo storeInfo)
            {
                lock (_modifiedScreenIdMap)
                {
                    // A store with no screen entry yields false without looking at any screen set.
                    return _modifiedScreenIdMap.TryGetValue((storeInfo.StoreId, storeInfo.StoreType), out var screens)
                           && screens.Contains(screenId);
                }
            }

            public bool IsObjectTypeChanged(ObjectType objectType, StoreInfo storeInfo)
            {
                if (storeInfo == null)
                {
                    throw new ArgumentNullException(nameof(storeInfo));
                }

                lock (_modifiedObjectTypeMap)
                {
                    // Scans the store's pairs one by one, matching on object type alone.
                    return _modifiedObjectTypeMap.TryGetValue((storeInfo.StoreId, storeInfo.StoreType), out var changeSet)
                           && changeSet.Any(t => t.objectType == objectType);
                }
            }

            public bool IsObjectTypeChanged(ObjectType objectType, ChangeType changeType, StoreInfo storeInfo)
            {
                if (storeInfo == null)
                {
                    throw new ArgumentNullException(nameof(storeInfo));
                }

                lock (_modifiedObjectTypeMap)
                {
                    // Uses set membership on the exact pair, with no scan.
                    return _modifiedObjectTypeMap.TryGetValue((storeInfo.StoreId, storeInfo.StoreType), out var changeSet)
                           && changeSet.Contains((objectType, changeType));
                }
            }

            /// <summary>
            /// Removes the store and everything recorded under it from this record only. The other
            /// tracking records keep their entries.
            /// </summary>
            public void DiscardAllTracking(StoreInfo storeInfo)
            {
                // Each collection is cleared under its own lock, so a TrackChanges on another
                // thread may add entries to one collection between these steps and survive the
                // discard.
                lock (_modifiedStores)
                {
                    _modifiedStores.Remove((storeInfo.StoreId, storeInfo.StoreType));
                }

                lock (_modifiedObjectTypeMap)
                {
                    _modifiedObjectTypeMap.Remove((storeInfo.StoreId, storeInfo.StoreType));
                }

                lock (_modifiedScreenIdMap)
                {
                    _modifiedScreenIdMap.Remove((storeInfo.StoreId, storeInfo.StoreType));
                }
            }
        }
    }
}
