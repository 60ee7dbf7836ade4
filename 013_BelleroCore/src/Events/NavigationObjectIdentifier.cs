/*
 * Describes one navigation target by object type, subtype, unique id, optional property name and
 * screen id. After construction only ScreenUniqueId and StoreInfo can change.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.Events
{
    public class NavigationObjectIdentifier
    {
        public ObjectType ObjectType { get; }

        public string Subtype { get; }

        public Guid UniqueId { get; }

        public string PropertyFullName { get; }

        /// <summary>
        /// Starts empty; callers add to it.
        /// </summary>
        public IList<Guid> ParentIds { get; } = new List<Guid>();

        public Guid? ScreenUniqueId { get; set; }

        public StoreInfo StoreInfo { get; set; }

        public NavigationObjectIdentifier(ObjectType objectType, string subtype, Guid uniqueId, Guid? screenUniqueId, string propertyFullName = null)
        {
            ObjectType = objectType;
            Subtype = subtype;
            UniqueId = uniqueId;
            ScreenUniqueId = screenUniqueId;
            PropertyFullName = propertyFullName;
        }
    }
}
