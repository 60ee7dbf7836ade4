/*
 * Carries the identity of an object (type, sub-type, id, full name) together with its parent ids
 * and an optional screen id. Every shorter constructor funnels into the six-argument one, which
 * normalizes the parent list and full name. FromPropertyObject builds an instance from a
 * PropertyObject and puts the screen id at the front of the parent list. OrderedObjectMetadata
 * adds a settable Order over the same constructor chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common
{
    /// <summary>
    /// Represents the object context information.
    /// </summary>
    public class ObjectMetadata
    {
        #region properties

        public Guid UniqueId { get; }

        public string ObjectFullName { get; }

        public ObjectType ObjectType { get; }

        public string? SubType { get; }

        public IList<Guid> ParentIds { get; }

        public Guid? ScreenUniqueId { get; }

        #endregion

        #region constructors

        /// <summary>
        /// Passes no parents and no screen id, so ParentIds ends up empty.
        /// </summary>
        public ObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName)
            : this(objectType, subType, uniqueId, fullName, null)
        {
        }

        /// <summary>
        /// The single parent becomes a one-element array.
        /// </summary>
        public ObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName, Guid parentId)
            : this(objectType, subType, uniqueId, fullName, new[] { parentId })
        {
        }

        public ObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName, IList<Guid> parentIds)
            : this(objectType, subType, uniqueId, fullName, parentIds, null)
        {
        }

        public ObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName,
            IList<Guid>? parentIds, Guid? screenId)
        {
            ObjectType = objectType;
            this.SubType = subType;
            UniqueId = uniqueId;
            // A null full name is stored as an empty string, so ObjectFullName is never null.
            ObjectFullName = fullName ?? string.Empty;

            // With a screen id and no parents, the screen becomes the only parent: screen S with
            // null or empty parents gives [S]. A non-empty list is kept as is, even when it lacks
            // S.
            if (screenId.HasValue)
            {
                if (parentIds == null || parentIds.Count == 0)
                {
                    parentIds = new[] { screenId.Value };
                }
            }
            else if (parentIds == null)
            {
                // Without a screen id a null list becomes an empty array; a list that was passed
                // in is stored by reference, not copied.
                parentIds = Array.Empty<Guid>();
            }

            ParentIds = parentIds;

            ScreenUniqueId = screenId;
        }

        #endregion

        /// <summary>
        /// Creates an ObjectMetadata instance from a PropertyObject.
        /// </summary>
        public static ObjectMetadata FromPropertyObject(PropertyObject? propertyObject, Guid? screenId = null)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }
            IList<Guid>? parentIds = propertyObject.ParentIds;
            // ToList copies the list before inserting, so the PropertyObject's own ParentIds is
            // left unchanged; parents [P] with screen S give [S, P]. A null list is left to the
            // constructor, which turns it into [S].
            if (screenId != null && parentIds != null && !parentIds.Contains(screenId.Value))
            {
                parentIds = parentIds.ToList();
                parentIds.Insert(0, screenId.Value);
            }
            return new ObjectMetadata(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName, parentIds, screenId);
        }
    }

    public class OrderedObjectMetadata : ObjectMetadata
    {

        /// <summary>
        /// No constructor sets this, so it starts at 0 until assigned.
        /// </summary>
        public long Order { get; set; }

        public OrderedObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName)
           : this(objectType, subType, uniqueId, fullName, null)
        {
        }

        public OrderedObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName, Guid parentId)
            : this(objectType, subType, uniqueId, fullName, new[] { parentId })
        {
        }

        public OrderedObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName, IList<Guid> parentIds)
            : this(objectType, subType, uniqueId, fullName, parentIds, null)
        {
        }

        public OrderedObjectMetadata(ObjectType objectType, string subType, Guid uniqueId, string? fullName,
            IList<Guid>? parentIds, Guid? screenId)
            : base(objectType, subType, uniqueId, fullName, parentIds, screenId)
        {
        }
    }
}
