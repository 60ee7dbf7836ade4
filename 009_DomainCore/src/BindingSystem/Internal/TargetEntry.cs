/*
 * Describes one object that bindings write to, together with its screen and parent ids and the
 * bindings aimed at it, keyed by string. As in SourceEntry, the filter interface sees Bindings
 * through a WrappedDictionary built once over the same dictionary, so later changes show through.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem.Internal
{
    [DebuggerDisplay("{ObjectFullName}, Type: {ObjectType}")]
    internal sealed class TargetEntry : IBindingTargetFilter
    {
        private readonly WrappedDictionary<string> _wrappedBindings;

        public ObjectType ObjectType { get; }

        public string? SubType { get; set; }

        /// <summary>
        /// Required and fixed after construction; the serialized form always carries it.
        /// </summary>
        public Guid ObjectId { get; }

        public string ObjectFullName { get; set; }

        public Guid? ScreenId { get; }

        public List<Guid> ParentIds { get; } = new List<Guid>();

        public Dictionary<string, BindingEntry> Bindings { get; } = new Dictionary<string, BindingEntry>();

        IReadOnlyList<Guid> IBindingTargetFilter.ParentIds => ParentIds;

        IReadOnlyDictionary<string, IBindingFilter> IBindingTargetFilter.Bindings => _wrappedBindings;

        public int ReferenceId { get; set; }

        public TargetEntry(ObjectType objectType, string? subType, Guid objectId, string objectFullName, Guid? screenId, IList<Guid>? parentIds)
        {
            ObjectType = objectType;
            SubType = subType;
            ObjectId = objectId;
            ObjectFullName = objectFullName;
            ScreenId = screenId;

            if (parentIds != null) ParentIds.AddRange(parentIds);

            _wrappedBindings = new WrappedDictionary<string>(Bindings);
        }
    }
}
