/*
 * Local variable whose children are exposed as typed LocalVariable objects, and whose parent list
 * is built from the single nullable ParentId. A separate options class carries a flag for whether
 * a restore should assign new ids.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    // Restore Options
    public class LocalVariableRestoreOptions
    {
        public bool AssignNewIds { get; set; }
    }

    public class LocalVariable : VariableBase
    {
        private PropertyObjectCollectionWrapper<LocalVariable> _childrenWrapper;
        /// <summary>
        /// The wrapper is created on first access and then reused. Because it hides the base member
        /// with new, code that holds a VariableBase reference still gets the untyped base
        /// collection.
        /// </summary>
        public new PropertyObjectCollectionWrapper<LocalVariable> Children => _childrenWrapper ??= new PropertyObjectCollectionWrapper<LocalVariable>(base.Children);

        public override IList<Guid> ParentIds
        {
            get
            {
                // Returns a new one-element array on each call when a parent is set, and null, not
                // an empty list, when there is none.
                if (ParentId != null)
                {
                    return new[] { ParentId.Value };
                }
                return null;
            }
        }

        public int? NoOfElements { get; internal set; }

        public LocalVariable(string name) : base(ObjectType.LocalVariable, name)
        {
        }
    }
}
