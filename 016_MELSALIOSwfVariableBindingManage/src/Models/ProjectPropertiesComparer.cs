/*
 * Treats two source project entries as equal when their ProjectId values are equal.
 */
namespace MELSALIO.Swf.VariableBindingManagementUI.Models
{
    using System.Collections.Generic;

    internal class ProjectPropertiesComparer : IEqualityComparer<SourceProjectProperties>
    {
        public bool Equals(SourceProjectProperties x, SourceProjectProperties y)
        {
            // A null x is never equal to anything, including another null.
            return x != null && (x.ProjectId.Equals(y?.ProjectId));
        }

        public int GetHashCode(SourceProjectProperties obj)
        {
            return obj.ProjectId.GetHashCode();
        }
    }
}
