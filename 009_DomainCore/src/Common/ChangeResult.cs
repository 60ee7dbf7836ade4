/*
 * Collects everything one change operation produces before it is applied: property changes, extra
 * changes, bindings to create or remove, resources to add or remove, and list edits. The generic
 * subclass adds the affected models keyed by Guid. ListChange records where a list property was
 * edited.
 */
using System;
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

#nullable enable

namespace Domain.Core.Common
{
    internal abstract class ChangeResult
    {
        protected ChangeResult(StoreInfo storeInfo, Guid? screenId)
        {
            if (storeInfo == null) throw new ArgumentNullException(nameof(storeInfo));
            AdditionalChanges = new ChangeInfoCollection(storeInfo, screenId);
            Changes = new ChangeInfoCollection(storeInfo, screenId);
        }

        /// <summary>
        /// Keeps the given collection itself, so entries added through Changes land in the caller's
        /// collection. AdditionalChanges always starts as a new empty collection with the same
        /// store and screen id as Changes, in both constructors.
        /// </summary>
        protected ChangeResult(ChangeInfoCollection changes)
        {
            Changes = changes ?? throw new ArgumentNullException(nameof(changes));
            AdditionalChanges = new ChangeInfoCollection(changes.StoreInfo, changes.ScreenUniqueId);
        }

        /// <summary>
        /// Hash sets, so adding the same id twice leaves one entry.
        /// </summary>
        public ICollection<Guid> BindingIdsToRemove { get; } = new HashSet<Guid>();

        public ICollection<Guid> ObjectIdsToRemoveBindings { get; } = new HashSet<Guid>();

        public IList<ListChange> ListChanges { get; } = new List<ListChange>();

        public ChangeInfoCollection Changes { get; }

        public ChangeInfoCollection AdditionalChanges { get; }

        public IList<BindingInfo> BindingsToCreate { get; } = new List<BindingInfo>();

        public IList<ResourceValue> ResourcesToRemove { get; } = new List<ResourceValue>();

        public IList<ResourceValue> ResourcesToAdd { get; } = new List<ResourceValue>();
    }

    internal class ChangeResult<TModel> : ChangeResult where TModel : class
    {
        public ChangeResult(StoreInfo storeInfo, Guid? screenId = null) : base(storeInfo, screenId)
        {
        }

        public ChangeResult(ChangeInfoCollection changes) : base(changes)
        {
        }

        /// <summary>
        /// Keyed by Guid, so adding a second model under the same id through Add throws, as
        /// Dictionary does.
        /// </summary>
        public IDictionary<Guid, TModel> Models { get; } = new Dictionary<Guid, TModel>();
    }

    internal class ListChange
    {
        public ListChange(Guid objectId, string listPropertyName, int startIndex)
        {
            ObjectId = objectId;
            ChangedListPropertyFullName = listPropertyName;
            ChangeStartIndex = startIndex;
        }

        public Guid ObjectId { get; }

        public string ChangedListPropertyFullName { get; }

        public int ChangeStartIndex { get; }
    }
}
