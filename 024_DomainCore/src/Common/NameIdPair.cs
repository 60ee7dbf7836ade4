/*
 * Pairs a Guid id and a display name, with an optional parent id, and gives them value equality.
 * Equals compares all three values, while GetHashCode combines only the id and name, so pairs that
 * differ only in parent share a hash code but still compare unequal.
 */
using System;

namespace Domain.Core.Common
{
    public sealed class NameIdPair
    {
        public NameIdPair()
        {
        }

        public NameIdPair(Guid id, string name)
        {
            UniqueId = id;
            Name = name;
        }

        public NameIdPair(Guid id, string name, Guid? parentId)
        {
            UniqueId = id;
            Name = name;
            ParentId = parentId;
        }

        public Guid UniqueId { get; set; }

        public Guid? ParentId { get; set; } = null;

        public string? Name { get; set; }

        public override string ToString()
        {
            // The parent id is left out of the text when it is null or Guid.Empty.
            return ParentId == null || ParentId == Guid.Empty
                ? $"Id: {UniqueId}, Name: {Name}"
                : $"Id: {UniqueId}, ParentId: {ParentId}, Name: {Name}";
        }

        public override bool Equals(object obj)
        {
            return obj is NameIdPair other && Equals(other);
        }

        public bool Equals(NameIdPair other)
        {
            if (other == null)
                return false;
            if (UniqueId != other.UniqueId || Name != other.Name)
                return false;
            // Two null parents match, one null and one set parent do not, and two set parents must
            // hold the same Guid.
            if (ParentId == null && other.ParentId == null)
                return true;
            if (ParentId != null && other.ParentId != null)
                return ParentId == other.ParentId;
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(UniqueId, Name);
        }
    }
}
