/*
 * Describes one object, and optionally one of its properties, that bindings read from, together
 * with its screen and parent ids and the bindings that use it. The filter interface sees Bindings
 * through a WrappedDictionary built once over that same dictionary, so entries added later show up
 * there without rebuilding the view.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem.Internal
{
    [DebuggerDisplay("{ObjectFullName}, Property: {PropertyFullName}, Type: {ObjectType}")]
    internal sealed class SourceEntry : IBindingSourceFilter
    {
        private readonly WrappedDictionary<Guid> _wrappedBindings;

        public ObjectType ObjectType { get; }

        public string? SubType { get; set; }

        public Guid? ObjectId { get; set; }

        public string ObjectFullName { get; set; }

        public string? PropertyFullName { get; }

        public Guid? ScreenId { get; }

        public List<Guid> ParentIds { get; } = new List<Guid>();

        public bool IsPropertyUndefined { get; set; }

        public Dictionary<Guid, BindingEntry> Bindings { get; } = new Dictionary<Guid, BindingEntry>();

        IReadOnlyList<Guid> IBindingSourceFilter.ParentIds => ParentIds;
        IReadOnlyDictionary<Guid, IBindingFilter> IBindingSourceFilter.Bindings => _wrappedBindings;

        /// <summary>
        /// Assigned by BindingsSerializationHelper so that bindings can refer to this entry by
        /// number in serialized data.
        /// </summary>
        public int ReferenceId { get; set; }

        public SourceEntry(ObjectType objectType, string? subType, Guid? objectId, string objectFullName, string? propertyName, Guid? screenId, IList<Guid>? parentIds)
        {
            ObjectType = objectType;
            SubType = subType;
            ObjectId = objectId;
            ObjectFullName = objectFullName;
            PropertyFullName = propertyName;
            ScreenId = screenId;

            // The given ids are copied into the entry's own list; null leaves that list empty.
            if (parentIds != null) ParentIds.AddRange(parentIds);

            _wrappedBindings = new WrappedDictionary<Guid>(Bindings);
        }
    }
}
