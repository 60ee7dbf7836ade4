/*
 * Holds an object type with an optional sub type, parent id collection and screen id, all set by
 * the constructor; only ScreenUniqueId can be changed afterwards.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Domain.Core.ValidationSystem
{
    public class CountValidationInfo
    {
        public CountValidationInfo(ObjectType objectType, string subType = null, ICollection<Guid> parentIds = null, Guid? screenUniqueId = null)
        {
            ObjectType = objectType;
            SubType = subType;
            ParentIds = parentIds;
            ScreenUniqueId = screenUniqueId;
        }

        public ObjectType ObjectType { get; }

        public string SubType { get; }

        public ICollection<Guid> ParentIds { get; }

        public Guid? ScreenUniqueId { get; set; }
    }
}
