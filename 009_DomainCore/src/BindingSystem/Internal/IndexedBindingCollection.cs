/*
 * Keeps an in-memory set of bindings and indexes it four ways: by binding id, by target object id
 * (each target maps property names to its bindings), by source key, and by source object name.
 * Queries copy entries out as Binding objects. Every public read takes a shared lock and every
 * change an exclusive lock, both on one ReaderWriterLockSlim through the private Lock helper. Adds
 * and updates run in two phases: ValidateAndCreateEntries reads the indexes and stages all work in
 * a CreatedEntries object, then removal, insertion and orphan cleanup apply it. Removals unlink a
 * binding from its target and sources, then drop any target or source left with no bindings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.BindingSystem.Internal
{
    internal class IndexedBindingCollection : IBindingQueryProvider
    {
        /// <summary>
        /// Disposable guard that enters the owner's read or write lock when constructed and exits
        /// it on Dispose, so callers hold it with a using block. The owner's ReaderWriterLockSlim
        /// is created with the default no-recursion policy, so a thread that takes it again while
        /// holding it gets a LockRecursionException. For that reason, locked code calls the Core
        /// and WithNoLock helpers rather than the public methods.
        /// </summary>
        private sealed class Lock : IDisposable
        {
            public Lock(IndexedBindingCollection owner, bool isRead)
            {
                _owner = owner;
                _isRead = isRead;
                if (_isRead)
                    _owner._lock.EnterReadLock();
                else
                    _owner._lock.EnterWriteLock();
            }

            public void Dispose()
            {
                if (_owner == null)
                    return;

                if (_isRead)
                    _owner._lock.ExitReadLock();
                else
                    _owner._lock.ExitWriteLock();
                // Clearing the owner makes a second Dispose a no-op, so the lock is never exited
                // twice.
                _owner = null;
            }

            private IndexedBindingCollection _owner;
            private readonly bool _isRead;
        }

        /// <summary>
        /// Staging area filled while a batch is validated. Nothing in it reaches the live indexes
        /// until AddEntries applies it, so an exception during validation leaves the collection as
        /// it was.
        /// </summary>
        private sealed class CreatedEntries
        {
            public List<BindingEntry> BindingEntries { get; } = new List<BindingEntry>();
            public List<BindingEntry> BindingEntriesToRemove { get; } = new List<BindingEntry>();
            public Dictionary<Guid, TargetEntry> NewTargets { get; } = new Dictionary<Guid, TargetEntry>();

            public Dictionary<SourceKey, SourceEntry> NewSources { get; } = new Dictionary<SourceKey, SourceEntry>();

            /// <summary>
            /// Maps each already indexed target to the last BindingTarget in the batch that
            /// referred to it. Those fields are copied onto the entry after the new bindings are
            /// added.
            /// </summary>
            public Dictionary<TargetEntry, BindingTarget> ExistingTargetsToUpdate { get; } =
                new Dictionary<TargetEntry, BindingTarget>();

            /// <summary>
            /// Same as ExistingTargetsToUpdate, for indexed sources: the last BindingSource in the
            /// batch for a given entry wins.
            /// </summary>
            public Dictionary<SourceEntry, BindingSource> ExistingSourcesToUpdate { get; } =
                new Dictionary<SourceEntry, BindingSource>();
        }

        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Primary index holding every binding in the collection. Full scans such as GetByFilter,
        /// GetByTargetScreenId and the converter queries iterate its values.
        /// </summary>
        private readonly Dictionary<Guid, BindingEntry> _bindingsById = new Dictionary<Guid, BindingEntry>();
        /// <summary>
        /// Keyed by target object id. A TargetEntry's Bindings map each property name to a single
        /// binding, so a target property carries at most one binding.
        /// </summary>
        private readonly Dictionary<Guid, TargetEntry> _targets = new Dictionary<Guid, TargetEntry>();
        /// <summary>
        /// Keyed by object type, object full name, property full name and screen id; the object id
        /// is not part of the key. Each SourceEntry's Bindings map binding id to every binding that
        /// reads from that source.
        /// </summary>
        private readonly Dictionary<SourceKey, SourceEntry> _sources = new Dictionary<SourceKey, SourceEntry>();

        /// <summary>
        /// Groups source entries by object type, full name and screen id, one entry per bound
        /// property, for GetBySourceNames. It must be kept in step with _sources on every add and
        /// remove.
        /// </summary>
        private readonly MultiValueDictionary<ObjectName, SourceEntry> _sourcesByObjectName =
            new MultiValueDictionary<ObjectName, SourceEntry>();

        /// <summary>
        /// Set by any add, update or removal that touched an entry, and cleared only by
        /// MarkAsUnchanged. The getter reads it without taking the lock.
        /// </summary>
        public bool IsModified { get; private set; }

        public IndexedBindingCollection()
        {
        }

        /// <summary>
        /// Builds the indexes from already created entries. It takes no lock and skips the checks
        /// AddOrUpdate applies. A repeated binding id makes _bindingsById.Add throw.
        /// </summary>
        public IndexedBindingCollection(IList<BindingEntry> bindingEntries)
        {
            if (bindingEntries == null)
                throw new ArgumentNullException(nameof(bindingEntries));

            foreach (var entry in bindingEntries)
            {
                _bindingsById.Add(entry.Id, entry);
                // The indexer overwrites, so when several entries share a target object id, the
                // TargetEntry of the last one is the one indexed.
                _targets[entry.Target.ObjectId] = entry.Target;
                entry.Target.Bindings[entry.TargetProperty] = entry;

                foreach (var source in entry.Sources)
                {
                    var sourceKey = new SourceKey(source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                        source.ScreenId);
                    // For a source key already seen, the binding is registered on the indexed
                    // SourceEntry and the new source object is not indexed.
                    if (_sources.TryGetValue(sourceKey, out var sourceEntry))
                    {
                        sourceEntry.Bindings[entry.Id] = entry;
                        continue;
                    }

                    source.Bindings.Add(entry.Id, entry);
                    _sources.Add(sourceKey, source);
                    // The same source is also filed under its object name, matching what
                    // AddNewSources does for later additions.
                    var objName = new ObjectName(source.ObjectType, source.ObjectFullName, source.ScreenId);
                    _sourcesByObjectName.Add(objName, source);
                }
            }
        }

        /// <summary>
        /// Single-binding form of AddOrUpdateRange; the same validation and replacement rules
        /// apply.
        /// </summary>
        public void AddOrUpdate(Binding binding)
        {
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));

            AddOrUpdateRangeCore(new[] {binding});
        }

        public void AddOrUpdateRange(IEnumerable<Binding> bindings)
        {
            if (bindings == null) throw ArgumentNull(nameof(bindings));

            AddOrUpdateRangeCore(bindings);
        }

        private void AddOrUpdateRangeCore(IEnumerable<Binding> bindings)
        {
            // The whole batch runs under one write lock, so readers never see a partly applied
            // batch.
            using (AcquireWriteLock())
            {
                AddOrUpdateRangeWithNoLock(bindings);
            }
        }

        /// <summary>
        /// Old entries are removed first, so re-adding a binding with the same id does not make
        /// _bindingsById.Add throw. Orphans are collected during removal but dropped only after
        /// AddEntries, because a target or source emptied by the removal may be reused by the new
        /// bindings. For example, updating binding B on target T with source S empties T and S;
        /// AddEntries gives each one binding again, and the recount keeps both.
        /// </summary>
        private void AddOrUpdateRangeWithNoLock(IEnumerable<Binding> bindings)
        {
            var createdEntries = ValidateAndCreateEntries(bindings);

            var (removed, orphanSources, orphanTargets) = RemoveEntries(createdEntries.BindingEntriesToRemove);
            var added = AddEntries(createdEntries);
            var removedOrphans = CheckAndRemoveOrphanEntries(orphanSources, orphanTargets);
            
            // Replacing a binding with an identical copy still counts as a change, since it is
            // removed and added again.
            if (removed || added || removedOrphans)
                IsModified = true;
        }

        /// <summary>
        /// Reads the indexes but writes only into the returned CreatedEntries. A binding that fails
        /// ValidateBasic, or has a new source without a name, therefore throws before any index
        /// changes, even when earlier bindings in the batch were valid.
        /// </summary>
        private CreatedEntries ValidateAndCreateEntries(IEnumerable<Binding> bindings)
        {
            var createdEntries = new CreatedEntries();
            var seenTargetIdAndProperty = new HashSet<(Guid id, string prop)>();

            foreach (var binding in bindings)
            {
                // Only the first binding per target object id and property in a batch is kept;
                // later ones are skipped silently and never validated. For a batch of A and B that
                // both bind property Text of object T, only A is applied.
                if (!seenTargetIdAndProperty.Add((binding.BindingTarget.ObjectId, binding.BindingTarget.PropertyFullName)))
                    continue;

                ValidateBasic(binding);

                // A binding whose id already exists is replaced, even if it now points at another
                // target or property.
                if (_bindingsById.TryGetValue(binding.Id, out var existingBindingById))
                    createdEntries.BindingEntriesToRemove.Add(existingBindingById);

                var existingBindingEntry = GetExistingBindingEntry(binding);
                // Any other binding already on this target property is also removed. The reference
                // check keeps one entry from being listed twice when it matches both by id and by
                // target property.
                if (existingBindingEntry != null && !ReferenceEquals(existingBindingById, existingBindingEntry))
                    createdEntries.BindingEntriesToRemove.Add(existingBindingEntry);
                
                var targetEntry = GetOrCreateTargetEntry(binding.BindingTarget, createdEntries);

                var entry = CreateBindingEntry(binding, targetEntry);
                // GetOrCreateSourceEntries is a lazy iterator; AddRange runs it here, and that is
                // when sources are staged and their names checked.
                entry.Sources.AddRange(GetOrCreateSourceEntries(binding.BindingSources, createdEntries));
                
                createdEntries.BindingEntries.Add(entry);
                
            }

            return createdEntries;
        }

        /// <summary>
        /// Returns the binding currently held on the same target object id and property name, or
        /// null when either lookup misses.
        /// </summary>
        private BindingEntry GetExistingBindingEntry(Binding binding)
        {
            if (_targets.TryGetValue(binding.BindingTarget.ObjectId, out var targetEntry) &&
                targetEntry.Bindings.TryGetValue(binding.BindingTarget.PropertyFullName, out var bindingEntry))
            {
                return bindingEntry;
            }

            return null;
        }

        /// <summary>
        /// Checks the required fields: non-empty text, a type other than NotSet, a target with
        /// object and property names, and at least one source. Individual sources are not checked
        /// here; CreateSourceEntry checks the names of new sources.
        /// </summary>
        private static void ValidateBasic(Binding binding)
        {
            if (string.IsNullOrEmpty(binding.BindingText))
                throw ArgumentInvalid(nameof(binding), "Invalid BindingText.");

            if (binding.Type == BindingType.NotSet)
                throw ArgumentInvalid(nameof(binding), "Invalid BindingType.");

            if (binding.BindingTarget == null)
                throw ArgumentInvalid(nameof(binding), "Invalid BindingTarget.");

            if (string.IsNullOrEmpty(binding.BindingTarget.ObjectFullName))
                throw ArgumentInvalid(nameof(binding), "Invalid BindingTarget ObjectFullName.");

            if (string.IsNullOrEmpty(binding.BindingTarget.PropertyFullName))
                throw ArgumentInvalid(nameof(binding), "Invalid BindingTarget PropertyName.");

            if (binding.BindingSources.Count == 0)
                throw ArgumentInvalid(nameof(binding), "BindingSources cannot be empty.");
        }

        /// <summary>
        /// The target property name comes from the binding, while the object data lives in the
        /// shared TargetEntry passed in.
        /// </summary>
        private static BindingEntry CreateBindingEntry(Binding binding, TargetEntry targetEntry)
        {
            return new BindingEntry(binding.Id, binding.Type, binding.Mode, binding.BindingText,
                binding.BindingTarget.PropertyFullName, targetEntry)
            {
                ConverterId = binding.ConverterId,
                ConverterName = binding.ConverterName
            };
        }

        /// <summary>
        /// Prefers an indexed target, scheduling its fields for refresh, then a target already
        /// staged in this batch. This way, all bindings in one batch on the same new object share a
        /// single TargetEntry.
        /// </summary>
        private TargetEntry GetOrCreateTargetEntry(BindingTarget target, CreatedEntries entries)
        {
            if (_targets.TryGetValue(target.ObjectId, out var targetEntry))
            {
                entries.ExistingTargetsToUpdate[targetEntry] = target;
                return targetEntry;
            }

            if (entries.NewTargets.TryGetValue(target.ObjectId, out targetEntry))
            {
                return targetEntry;
            }

            targetEntry = CreateTargetEntry(target);
            entries.NewTargets.Add(target.ObjectId, targetEntry);

            return targetEntry;
        }

        private static TargetEntry CreateTargetEntry(BindingTarget target)
        {
            return new TargetEntry(target.ObjectType, target.SubType, target.ObjectId, target.ObjectFullName,
                target.ScreenId, target.ParentIds);
        }

        /// <summary>
        /// Follows the same three-step lookup as GetOrCreateTargetEntry, keyed by SourceKey. The
        /// name check in CreateSourceEntry runs only for sources that are neither indexed nor
        /// staged.
        /// </summary>
        private IEnumerable<SourceEntry> GetOrCreateSourceEntries(IList<BindingSource> sources, CreatedEntries entries)
        {
            foreach (var source in sources)
            {
                var sourceKey = new SourceKey(source.ObjectType, source.ObjectFullName, source.PropertyFullName,
                    source.ScreenId);

                if (_sources.TryGetValue(sourceKey, out var sourceEntry))
                {
                    entries.ExistingSourcesToUpdate[sourceEntry] = source;
                    yield return sourceEntry;
                    continue;
                }

                if (entries.NewSources.TryGetValue(sourceKey, out sourceEntry))
                {
                    yield return sourceEntry;
                    continue;
                }

                sourceEntry = CreateSourceEntry(source);
                entries.NewSources.Add(sourceKey, sourceEntry);
                yield return sourceEntry;
            }
        }

        private static SourceEntry CreateSourceEntry(BindingSource source)
        {
            if (string.IsNullOrEmpty(source.ObjectFullName))
                throw ArgumentInvalid(nameof(source), "Source name cannot be empty.");

            return new SourceEntry(source.ObjectType, source.SubType, source.ObjectId, source.ObjectFullName,
                source.PropertyFullName, source.ScreenId, source.ParentIds)
            {
                IsPropertyUndefined = source.IsPropertyUndefined
            };
        }

        /// <summary>
        /// Copies ObjectFullName, SubType, ObjectId, ParentIds and IsPropertyUndefined from the
        /// incoming source. ObjectType, PropertyFullName and ScreenId, the rest of the SourceKey
        /// the entry was found by, are left as they are. ParentIds is emptied when the incoming
        /// list is null or empty.
        /// </summary>
        private static void UpdateSourceEntry(SourceEntry sourceEntry, BindingSource source)
        {
            if (string.IsNullOrEmpty(source.ObjectFullName))
                throw ArgumentInvalid(nameof(source), "Source name cannot be empty.");

            sourceEntry.ObjectFullName = source.ObjectFullName;
            sourceEntry.SubType = source.SubType;
            sourceEntry.ObjectId = source.ObjectId;

            sourceEntry.ParentIds.Clear();
            if (source.ParentIds?.Count > 0)
                sourceEntry.ParentIds.AddRange(source.ParentIds);

            sourceEntry.IsPropertyUndefined = source.IsPropertyUndefined;
        }

        /// <summary>
        /// Only ObjectFullName and SubType are refreshed; ObjectType, ScreenId and ParentIds keep
        /// the values the entry was created with.
        /// </summary>
        private static void UpdateTargetEntry(TargetEntry targetEntry, BindingTarget bindingTarget)
        {
            targetEntry.ObjectFullName = bindingTarget.ObjectFullName;
            targetEntry.SubType = bindingTarget.SubType;
        }

        /// <summary>
        /// Returns copies of the removed bindings. Unknown ids are skipped, and an id given twice
        /// yields two copies.
        /// </summary>
        public IList<Binding> RemoveByIds(IEnumerable<Guid> bindingIds)
        {
            if (bindingIds == null)
                throw ArgumentNull(nameof(bindingIds));

            return RemoveByIdsCore(bindingIds);
        }

        private IList<Binding> RemoveByIdsCore(IEnumerable<Guid> bindingIds)
        {
            using (AcquireWriteLock())
            {
                var entriesToRemove = bindingIds.Select(id => _bindingsById.TryGetValue(id, out var entry) ? entry : null)
                                                .OfType<BindingEntry>()
                                                .ToList();
                return RemoveBindingsCore(entriesToRemove);
            }
        }

        public IList<Binding> RemoveByTargetIds(IEnumerable<Guid> objectIds)
        {
            if (objectIds == null)
                throw ArgumentNull(nameof(objectIds));

            return RemoveByTargetIdsCore(objectIds);
        }

        private IList<Binding> RemoveByTargetIdsCore(IEnumerable<Guid> objectIds)
        {
            using (AcquireWriteLock())
            {
                // ToList materializes the list before removal, because RemoveEntries changes each
                // target's Bindings dictionary and enumerating a dictionary while it changes
                // throws.
                var entriesToRemove = objectIds.Select(id => _targets.TryGetValue(id, out var target) ? target : null)
                    .OfType<TargetEntry>()
                    .SelectMany(t => t.Bindings.Values)
                    .ToList();

                return RemoveBindingsCore(entriesToRemove);
            }
        }

        /// <summary>
        /// Removes the bindings on any target whose own id, or any of whose parent ids, is in the
        /// list, so deleting an object also removes bindings on objects that list it as a parent.
        /// Unlike the other removals, it returns nothing.
        /// </summary>
        public void RemoveBindingsOfDeletedObjectIds(IEnumerable<Guid> objectIds)
        {
            if (objectIds == null)
                throw ArgumentNull(nameof(objectIds));

            // The ids are collected once, before the write lock is taken, and each target is then
            // tested against that collection.
            var searchIds = objectIds.ToSearchableCollection();
            RemoveBindingsOfDeletedObjectIdsCore(searchIds);
        }

        private void RemoveBindingsOfDeletedObjectIdsCore(ICollection<Guid> objectIds)
        {
            using (AcquireWriteLock())
            {
                var entriesToRemove =
                    _targets.Values.Where(t =>
                                {
                                    return objectIds.Contains(t.ObjectId) || t.ParentIds.Any(objectIds.Contains);
                                })
                        .SelectMany(t => t.Bindings.Values)
                        .ToList();

                RemoveBindingsByEntries(entriesToRemove);
            }
        }

        public IList<Binding> RemoveByTargetIdAndProperties(IEnumerable<TargetIdWithProperty> targetIdWithProperties)
        {
            if (targetIdWithProperties == null)
                throw ArgumentNull(nameof(targetIdWithProperties));

            return RemoveByTargetIdAndPropertiesCore(targetIdWithProperties);
        }

        /// <summary>
        /// Target ids that are not indexed, and property names with no binding, are skipped.
        /// </summary>
        private IList<Binding> RemoveByTargetIdAndPropertiesCore(IEnumerable<TargetIdWithProperty> targetIdWithProperties)
        {
            using (AcquireWriteLock())
            {
                var entriesToRemove = new List<BindingEntry>();
                foreach (var targetIdWithProperty in targetIdWithProperties)
                {
                    if (_targets.TryGetValue(targetIdWithProperty.ObjectId, out var targetEntry))
                    {
                        entriesToRemove.AddRange(targetIdWithProperty.PropertyNames
                                                                     .Select(p => targetEntry.Bindings.TryGetValue(p, out var entry) ? entry : null)
                                                                     .OfType<BindingEntry>());
                    }
                }

                return RemoveBindingsCore(entriesToRemove);
            }
        }

        /// <summary>
        /// Copies are made before removal, so the returned bindings carry the target and source
        /// data as they were.
        /// </summary>
        private IList<Binding> RemoveBindingsCore(IList<BindingEntry> bindingEntries)
        {
            var removedBindings = bindingEntries.Select(CreateBinding).ToList(bindingEntries.Count);
            RemoveBindingsByEntries(bindingEntries);
            return removedBindings;

        }

        /// <summary>
        /// Shared tail of every removal: unlink the entries, then drop targets and sources left
        /// empty.
        /// </summary>
        private void RemoveBindingsByEntries(IList<BindingEntry> bindingEntries)
        {
            var (removed, orphanSources, orphanTargets) = RemoveEntries(bindingEntries);
            var removedOrphans = CheckAndRemoveOrphanEntries(orphanSources, orphanTargets);
            
            if (removed || removedOrphans)
                IsModified = true;
        }

        /// <summary>
        /// Takes the write lock so the reset cannot interleave with a batch that is setting the
        /// flag.
        /// </summary>
        public void MarkAsUnchanged()
        {
            using (AcquireWriteLock())
            {
                IsModified = false;
            }
        }

        public BindingCollection GetByTargetId(Guid targetId)
        {
            return GetByTargetIdCore(targetId);
        }

        /// <summary>
        /// Replaces the values of the object's bound properties with binding values for the
        /// bindings this collection holds on it.
        /// </summary>
        public void SetBindings(PropertyObject propertyObject)
        {
            if (propertyObject == null)
                throw ArgumentNull(nameof(propertyObject));

            // The copies are fetched under the read lock; FillBindingValues runs after the lock is
            // released.
            ServiceHelper.FillBindingValues(propertyObject, GetByTargetIdCore(propertyObject.UniqueId));
        }

        private BindingCollection GetByTargetIdCore(Guid targetId)
        {
            using (AcquireReadLock())
            {
                var retVal = new BindingCollection();
                // An unknown target id gives an empty collection rather than null.
                if (!_targets.TryGetValue(targetId, out var target))
                    return retVal;

                target.Bindings.Values.Select(CreateBinding).ForEach(retVal.Add);
                return retVal;
            }
        }

        public Binding GetByTargetId(Guid targetId, string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            return GetByTargetIdCore(targetId, propertyName);
        }

        /// <summary>
        /// Returns the indexed BindingEntry itself, not a copy, and the read lock is already
        /// released when the caller uses it.
        /// </summary>
        public IBindingFilter GetByTargetIdInternal(Guid targetId, string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            return GetEntryByTargetIdCore(targetId, propertyName);
        }

        /// <summary>
        /// The Binding copy is built after the read lock taken in GetEntryByTargetIdCore has been
        /// released.
        /// </summary>
        private Binding GetByTargetIdCore(Guid targetId, string propertyName)
        {
            var entry = GetEntryByTargetIdCore(targetId, propertyName);
            if (entry != null) return CreateBinding(entry);
            return null;
        }

        private BindingEntry GetEntryByTargetIdCore(Guid targetId, string propertyName)
        {
            using (AcquireReadLock())
            {
                if (!_targets.TryGetValue(targetId, out var targetEntry))
                    return null;

                if (!targetEntry.Bindings.TryGetValue(propertyName, out var entry))
                    return null;

                return entry;
            }
        }

        public IList<Binding> GetByTargetIds(IEnumerable<Guid> targetIds)
        {
            if (targetIds == null)
                throw ArgumentNull(nameof(targetIds));

            return GetByTargetIdsCore(targetIds);
        }

        /// <summary>
        /// Ids that are not indexed are skipped; a repeated id yields its bindings twice.
        /// </summary>
        private IList<Binding> GetByTargetIdsCore(IEnumerable<Guid> targetIds)
        {
            using (AcquireReadLock())
            {
                return targetIds.Select(id => _targets.TryGetValue(id, out var targetEntry) ? targetEntry : null)
                                                .OfType<TargetEntry>()
                                                .SelectMany(e => e.Bindings.Values.Select(CreateBinding))
                                                .ToList();
            }
        }

        public IList<Binding> GetByTargetScreenId(Guid screenId)
        {
            return GetByTargetScreenIdCore(screenId);
        }

        /// <summary>
        /// Scans every binding and compares the screen id of its target.
        /// </summary>
        private IList<Binding> GetByTargetScreenIdCore(Guid screenId)
        {
            using (AcquireReadLock())
            {
                return _bindingsById.Values
                                    .Where(b => b.Target.ScreenId == screenId)
                                    .Select(CreateBinding)
                                    .ToList();
            }
        }

        public IList<Binding> GetByIds(IEnumerable<Guid> bindingIds)
        {
            if (bindingIds == null)
                throw ArgumentNull(nameof(bindingIds));

            return GetByIdsCore(bindingIds);
        }

        private IList<Binding> GetByIdsCore(IEnumerable<Guid> bindingIds)
        {
            using (AcquireReadLock())
            {
                return bindingIds.Select(id => _bindingsById.TryGetValue(id, out var entry) ? entry : null)
                                                .OfType<BindingEntry>()
                                                .Select(CreateBinding)
                                                .ToList();
            }
        }

        public IList<Binding> GetByFilter(Expression<Func<IBindingFilter, bool>> predicate)
        {
            return GetByFilterCore<Binding>(predicate, null);
        }

        public IList<T> GetByFilter<T>(Expression<Func<IBindingFilter, bool>> predicate, Expression<Func<IBindingFilter, T>> selector)
        {
            if (selector == null && typeof(T) != typeof(Binding)) throw ArgumentNull(nameof(selector));
            return GetByFilterCore(predicate, selector);
        }

        /// <summary>
        /// A null predicate matches every binding. With no selector, each entry is copied into a
        /// Binding and cast to T, which the public generic overload allows only when T is Binding.
        /// Both expressions are compiled on every call, under the read lock.
        /// </summary>
        private IList<T> GetByFilterCore<T>(Expression<Func<IBindingFilter, bool>> predicate, Expression<Func<IBindingFilter, T>> selector)
        {
            using (AcquireReadLock())
            {
                var filter = predicate?.Compile();
                var transformer = selector?.Compile() ?? (b => CreateBinding(b.Cast<BindingEntry>()).Cast<T>());

                return _bindingsById.Values
                                    .Where(b => filter == null || filter(b))
                                    .Select(b => transformer(b))
                                    .ToList();
            }
        }

        public IList<Binding> GetByTargetFilter(Expression<Func<IBindingTargetFilter, bool>> targetPredicate, Expression<Func<IBindingFilter, bool>> bindingPredicate)
        {
            return GetByTargetFilterCore<Binding>(targetPredicate, bindingPredicate, null);
        }

        public IList<T> GetByTargetFilter<T>(Expression<Func<IBindingTargetFilter, bool>> targetPredicate,
                                             Expression<Func<IBindingFilter, bool>> bindingPredicate,
                                             Expression<Func<IBindingFilter, T>> selector)
        {
            if (selector == null && typeof(T) != typeof(Binding)) throw ArgumentNull(nameof(selector));
            return GetByTargetFilterCore(targetPredicate, bindingPredicate, selector);
        }

        /// <summary>
        /// The target predicate is required and compiled unconditionally; the binding predicate is
        /// optional. Bindings are visited target by target, so each appears at most once.
        /// </summary>
        private IList<T> GetByTargetFilterCore<T>(Expression<Func<IBindingTargetFilter, bool>> targetPredicate,
                                                  Expression<Func<IBindingFilter, bool>> bindingPredicate,
                                                  Expression<Func<IBindingFilter, T>> selector)
        {
            using (AcquireReadLock())
            {
                var targetFilter = targetPredicate.Compile();
                var bindingFilter = bindingPredicate?.Compile();
                var transformer = selector?.Compile() ?? (b => CreateBinding(b.Cast<BindingEntry>()).Cast<T>());
                return _targets.Values.Where(t => targetFilter(t))
                                    .SelectMany(t => t.Bindings.Values)
                                    .Where(b => bindingFilter == null || bindingFilter(b))
                                    .Select(b => transformer(b))
                                    .ToList();
            }
        }

        public IList<Binding> GetBySourceFilter(Expression<Func<IBindingSourceFilter, bool>> sourcePredicate,
                                                Expression<Func<IBindingFilter, bool>> bindingPredicate = null)
        {
            return GetBySourceFilterCore<Binding>(sourcePredicate, bindingPredicate, null);
        }

        public IList<T> GetBySourceFilter<T>(Expression<Func<IBindingSourceFilter, bool>> sourcePredicate,
                                             Expression<Func<IBindingFilter, bool>> bindingPredicate,
                                             Expression<Func<IBindingFilter, T>> selector)
        {
            if (selector == null && typeof(T) != typeof(Binding)) throw ArgumentNull(nameof(selector));
            return GetBySourceFilterCore<T>(sourcePredicate, bindingPredicate, selector);
        }

        /// <summary>
        /// Bindings are reached through matching source entries, so a binding with several matching
        /// sources appears once for each of them.
        /// </summary>
        private IList<T> GetBySourceFilterCore<T>(Expression<Func<IBindingSourceFilter, bool>> sourcePredicate,
                                                  Expression<Func<IBindingFilter, bool>> bindingPredicate,
                                                  Expression<Func<IBindingFilter, T>> selector)
        {
            using (AcquireReadLock())
            {
                var sourceFilter = sourcePredicate.Compile();
                var bindingFilter = bindingPredicate?.Compile();
                var transformer = selector?.Compile() ?? (b => CreateBinding(b.Cast<BindingEntry>()).Cast<T>());
                return _sources.Values.Where(t => sourceFilter(t))
                                      .SelectMany(t => t.Bindings.Values)
                                      .Where(b => bindingFilter == null || bindingFilter(b))
                                      .Select(b => transformer(b))
                                      .ToList();
            }
        }

        public IList<Binding> GetBySourceNames(IEnumerable<ObjectName> sourceNames)
        {
            if (sourceNames == null)
                throw ArgumentNull(nameof(sourceNames));

            return GetBySourceNamesCore(sourceNames);
        }

        /// <summary>
        /// Names with no entries contribute nothing. An object name groups one source entry per
        /// property, so a binding that reads two properties of the same object is returned twice.
        /// </summary>
        private IList<Binding> GetBySourceNamesCore(IEnumerable<ObjectName> sourceNames)
        {
            using (AcquireReadLock())
            {
                return sourceNames.SelectMany(objName =>
                                 _sourcesByObjectName.TryGetValue(objName, out var entries)
                                     ? entries
                                     : Enumerable.Empty<SourceEntry>())
                                 .SelectMany(e => e.Bindings.Values.Select(CreateBinding))
                                 .ToList();
            }
        }

        public IList<Binding> GetByConverterIds(IEnumerable<Guid> converterIds)
        {
            if (converterIds == null)
                throw ArgumentNull(nameof(converterIds));

            return GetByConverterIdsCore(converterIds);
        }

        /// <summary>
        /// Bindings without a converter id never match. The ids are collected before the read lock
        /// is taken.
        /// </summary>
        private IList<Binding> GetByConverterIdsCore(IEnumerable<Guid> converterIds)
        {
            var searchableIds = converterIds.ToSearchableCollection();
            using (AcquireReadLock())
            {
                return _bindingsById.Values.Where(b => b.ConverterId.HasValue && searchableIds.Contains(b.ConverterId.Value))
                        .Select(CreateBinding).ToList();
            }
        }

        public IList<Binding> GetByConverterNames(IEnumerable<string> converterNames)
        {
            if (converterNames == null)
                throw ArgumentNull(nameof(converterNames));

            return GetByConverterNamesCore(converterNames);
        }

        /// <summary>
        /// Bindings whose converter name is null or empty never match. The names are collected
        /// before the read lock is taken.
        /// </summary>
        private IList<Binding> GetByConverterNamesCore(IEnumerable<string> converterNames)
        {
            var searchableNames = converterNames.ToSearchableCollection();
            using (AcquireReadLock())
            {
                return _bindingsById.Values.Where(b => b.ConverterName?.Length > 0 && searchableNames.Contains(b.ConverterName))
                    .Select(CreateBinding).ToList();
            }
        }

        public IList<Binding> GetByTargetType(ObjectType targetType)
        {
            return GetByTargetTypeCore(targetType);
        }

        private IList<Binding> GetByTargetTypeCore(ObjectType targetType)
        {
            using (AcquireReadLock())
            {
                // Matches on the target's ObjectType only, so every binding on each matching
                // target is returned.
                return _targets.Values.Where(t => t.ObjectType == targetType)
                                      .SelectMany(t => t.Bindings.Values)
                                      .Select(CreateBinding)
                                      .ToList();
            }
        }

        private Lock AcquireWriteLock()
        {
            return new Lock(this, false);
        }

        private Lock AcquireReadLock()
        {
            return new Lock(this, true);
        }

        /// <summary>
        /// Unlinks each entry from _bindingsById, its target and its sources, and returns
        /// candidates for orphan removal. A target is listed only when this removal emptied it; a
        /// source is listed whenever it is empty afterwards, so it may be listed more than once.
        /// The removed flag is true whenever the sequence is non-empty, even if its ids were no
        /// longer indexed. The entries keep their own Target and Sources references.
        /// </summary>
        private (bool removed, List<SourceEntry> orphanSources, List<TargetEntry> orphanTargets) RemoveEntries(IEnumerable<BindingEntry> entries)
        {
            var orphanSources = new List<SourceEntry>();
            var orphanTargets = new List<TargetEntry>();
            var removedEntries = false;

            foreach (var entry in entries)
            {
                removedEntries = true;
                _bindingsById.Remove(entry.Id);

                if (entry.Target.Bindings.Remove(entry.TargetProperty) && entry.Target.Bindings.Count == 0)
                {
                    orphanTargets.Add(entry.Target);
                }

                foreach (var source in entry.Sources)
                {
                    source.Bindings.Remove(entry.Id);
                    if (source.Bindings.Count == 0)
                        orphanSources.Add(source);
                }
            }
            return (removedEntries, orphanSources, orphanTargets);
        }

        /// <summary>
        /// New sources and targets enter the indexes before the binding entries link to them, and
        /// reused entries get their field refresh last. The result is true when anything new was
        /// inserted.
        /// </summary>
        private bool AddEntries(CreatedEntries entries)
        {
            var added = AddNewSources(entries);
            if (AddNewTargets(entries))
                added = true;
            if (AddBindingEntries(entries))
                added = true;

            entries.ExistingSourcesToUpdate.ForEach(kv => UpdateSourceEntry(kv.Key, kv.Value));
            entries.ExistingTargetsToUpdate.ForEach(kv => UpdateTargetEntry(kv.Key, kv.Value));

            return added;
        }

        /// <summary>
        /// Each new source is registered in both source indexes; RemoveSourceEntries removes it
        /// from both.
        /// </summary>
        private bool AddNewSources(CreatedEntries entries)
        {
            var added = false;
            foreach (var sourceKv in entries.NewSources)
            {
                added = true;
                var sourceEntry = sourceKv.Value;
                _sources.Add(sourceKv.Key, sourceEntry);
                _sourcesByObjectName.Add(new ObjectName(sourceEntry.ObjectType, sourceEntry.ObjectFullName, sourceEntry.ScreenId), sourceEntry);
            }

            return added;
        }

        private bool AddNewTargets(CreatedEntries entries)
        {
            var added = false;
            foreach (var targetEntry in entries.NewTargets.Select(targetEntry => targetEntry.Value))
            {
                added = true;
                _targets.Add(targetEntry.ObjectId, targetEntry);
            }

            return added;
        }

        private bool AddBindingEntries(CreatedEntries entries)
        {
            var added = false;

            // Indexer assignments link the entry into its target and sources. Any binding already
            // on this target property was scheduled for removal during validation and removed
            // before this runs.
            foreach (var entry in entries.BindingEntries)
            {
                added = true;
                _bindingsById.Add(entry.Id, entry);
                entry.Target.Bindings[entry.TargetProperty] = entry;
                entry.Sources.ForEach(source => source.Bindings[entry.Id] = entry);
            }

            return added;
        }

        /// <summary>
        /// The counts are checked again because AddEntries may have given a listed source or target
        /// new bindings. The result is the value ForEach returns, which this code treats as
        /// "something was removed".
        /// </summary>
        private bool CheckAndRemoveOrphanEntries(List<SourceEntry> orphanSources, List<TargetEntry> orphanTargets)
        {
            var removedOrphans = orphanSources.Where(orphanEntry => orphanEntry.Bindings.Count == 0)
                                              .ForEach(RemoveSourceEntries);

            if (orphanTargets.Where(orphanEntry => orphanEntry.Bindings.Count == 0)
                             .ForEach(RemoveTargetEntries))
            {
                removedOrphans = true;
            }
            return removedOrphans;
        }

        private void RemoveSourceEntries(SourceEntry sourceEntry)
        {
            // The key is rebuilt from the entry's current fields, which must match the key it was
            // added under or the lookup misses.
            _sources.Remove(new SourceKey(sourceEntry.ObjectType, sourceEntry.ObjectFullName, sourceEntry.PropertyFullName, sourceEntry.ScreenId));
            _sourcesByObjectName.Remove(new ObjectName(sourceEntry.ObjectType, sourceEntry.ObjectFullName, sourceEntry.ScreenId), sourceEntry);
        }

        private void RemoveTargetEntries(TargetEntry targetEntry)
        {
            _targets.Remove(targetEntry.ObjectId);
        }

        /// <summary>
        /// Builds a detached copy. ParentIds lists are copied with ToList, so changing a returned
        /// Binding does not alter the indexed entries.
        /// </summary>
        private static Binding CreateBinding(BindingEntry entry)
        {
            var retVal = new Binding
            {
                BindingText = entry.BindingText,
                ConverterId = entry.ConverterId,
                ConverterName = entry.ConverterName,
                Id = entry.Id,
                Mode = entry.Mode,
                Type = entry.Type,
                BindingTarget = CreateBindingTarget(entry, entry.Target)
            };
            retVal.BindingSources.AddRange(entry.Sources.Select(CreateBindingSource));
            return retVal;
        }

        private static BindingTarget CreateBindingTarget(BindingEntry entry, TargetEntry target)
        {
            return new BindingTarget
            {
                ObjectFullName = target.ObjectFullName,
                ObjectId = target.ObjectId,
                ObjectType = target.ObjectType,
                ParentIds = target.ParentIds.ToList(),
                PropertyFullName = entry.TargetProperty,
                ScreenId = target.ScreenId,
                SubType = target.SubType
                
            };
        }

        private static BindingSource CreateBindingSource(SourceEntry entry)
        {
            return new BindingSource
            {
                IsPropertyUndefined = entry.IsPropertyUndefined,
                ObjectFullName = entry.ObjectFullName,
                ObjectId = entry.ObjectId,
                ObjectType = entry.ObjectType,
                ParentIds = entry.ParentIds.ToList(),
                PropertyFullName = entry.PropertyFullName,
                ScreenId = entry.ScreenId,
                SubType = entry.SubType
            };
        }

        /// <summary>
        /// The live value collections are passed to the helper while the read lock is held; the
        /// lock is released when this method returns.
        /// </summary>
        public SerializableBindingData GetSerializableData()
        {
            using (AcquireReadLock())
            {
                return BindingsSerializationHelper.CreateSerializableData(_bindingsById.Values,
                    _sources.Values, _targets.Values);
            }
        }
    }
}
