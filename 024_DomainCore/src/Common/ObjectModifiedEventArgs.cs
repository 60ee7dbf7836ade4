/*
 * Event payload describing a set of object changes; every property except ChangeInfo is derived
 * from ChangeInfo and is null when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common
{
    public class ObjectModifiedEventArgs : EventArgs, IEventPayload
    {
        public Guid? ScreenUniqueId => ChangeInfo?.ScreenUniqueId;

        /// <summary>
        /// Gets all the details about the changes
        /// </summary>
        public ChangeInfoCollection? ChangeInfo { get; set; }

        public ICollection<ObjectType>? ObjectTypes
        {
            get
            {
                // Builds a new set on each get, flattening the items of every change entry and
                // keeping each ObjectType once.
                return ChangeInfo != null
                    ? new HashSet<ObjectType>(ChangeInfo
                        .SelectMany(c => c.Value)
                        .Select(c => c.ObjectType))
                    : null;
            }
        }

        public StoreInfo? StoreInfo => ChangeInfo?.StoreInfo;
    }
}
