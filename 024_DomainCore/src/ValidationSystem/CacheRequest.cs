/*
 * Carries one cache load request: an object type, an optional screen id, a CacheAll flag and a set
 * of object ids.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public class CacheRequest
    {
        public CacheRequest(ObjectType objectType, Guid? screenId)
        {
            ObjectType = objectType;
            ScreenId = screenId;
            // Backed by a HashSet, so adding the same id twice keeps a single entry.
            ObjectIds = new HashSet<Guid>();
        }

        public ObjectType ObjectType { get; }

        public bool CacheAll { get; set; }

        public Guid? ScreenId { get; }

        public ICollection<Guid> ObjectIds { get; }
    }
}
