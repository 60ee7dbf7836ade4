/*
 * Carries the details of one property value change on a target object: its id and names, the
 * property, the old and new values, an optional screen id, the object type, subtype and parent
 * ids.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Bellero.Core.UndoRedo
{
    public class UndoBindingInfo
    {
        public UndoBindingInfo()
        {
            
        }

        public Guid TargetId { get; set; }
        public string TargetObjectFullName { get; set; }
        public string TargetObjectName { get; set; }
        public string PropertyFullName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public Guid? ScreenId { get; set; }
        public ObjectType ObjectType { get; set; }
        public string SubType { get; set; }
        public IList<Guid> TargetParentIds { get; set; }
    }
}
