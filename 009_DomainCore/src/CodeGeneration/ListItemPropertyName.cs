using System;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    ///     Defines the legacy naming for the list item from compound composite naming.
    /// </summary>
    internal class ListItemPropertyName : IEquatable<ListItemPropertyName>
    {
        public ListItemPropertyName(Domain.Core.Common.ObjectType objectType, string subType,
            string parentPropertyFullName)
        {
            ObjectType = objectType;
            SubType = subType;
            ParentPropertyFullName = parentPropertyFullName;
        }

        /// <summary>
        ///     Object type of ODM
        /// </summary>
        public Domain.Core.Common.ObjectType ObjectType { get; }

        /// <summary>
        /// Sub type of ODM
        /// </summary>
        public string SubType { get; }

        /// <summary>
        ///     Parent property name with full name.
        /// </summary>
        public string ParentPropertyFullName { get; }

        /// <summary>
        /// Equal when all three fields match; strings are compared ordinally and case-sensitively.
        /// </summary>
        public bool Equals(ListItemPropertyName other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return ObjectType == other.ObjectType &&
                   SubType == other.SubType &&
                   ParentPropertyFullName == other.ParentPropertyFullName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListItemPropertyName);
        }

        /// <summary>
        /// Uses the same fields as Equals, which dictionary lookups need to stay consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine((int)ObjectType, SubType, ParentPropertyFullName);
        }
    }
}
