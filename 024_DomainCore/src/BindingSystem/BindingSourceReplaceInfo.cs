/*
 * Describes renaming a binding source: object kind, old and new object name, old and new property
 * name, and whether all property names are replaced.
 */
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    public class BindingSourceReplaceInfo
    {
        public ObjectType ObjectType { get; set; }
        public string OldObjectName { get; set; }
        public string NewObjectName { get; set; }
        public string OldPropertyName { get; set; }
        public string NewPropertyName { get; set; }
        public bool ReplaceAllPropertyNames { get; set; }
    }
}
