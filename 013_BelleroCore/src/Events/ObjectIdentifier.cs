/*
 * Freely settable description of an object by store, optional type, subtype, id, full name,
 * property names, and parent and child ids.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.Events
{
    public class ObjectIdentifier
    {
        public StoreInfo StoreInfo { get; set; }

        public ObjectType? ObjectType { get; set; }

        public string Subtype { get; set; }

        public Guid UniqueId { get; set; }

        public string ObjectFullName { get; set; }

        /// <summary>
        /// Each list property starts as null.
        /// </summary>
        public IList<string> PropertyFullNames { get; set; }

        public IList<Guid> ParentIds { get; set; }

        public IList<Guid> ChildIds { get; set; }
    }
}
