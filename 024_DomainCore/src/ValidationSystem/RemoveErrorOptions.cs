/*
 * Options holding a set of object types; the set starts empty and ignores duplicates.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public class RemoveErrorOptions
    {
        public ICollection<ObjectType> ObjectTypes { get; }  = new HashSet<ObjectType>();
    }
}
