/*
 * Describes sorting by one property name in one direction, as an immutable value compared by both
 * name and direction.
 */
using System;

namespace Domain.Core.Common
{
    public readonly struct SortDescription : IEquatable<SortDescription>
    {
        public SortDirection Direction { get; }
        
        public string PropertyName { get; }

        public SortDescription(string propertyName, SortDirection direction)
        {
            // A null name is rejected; only default(SortDescription), which skips this
            // constructor, can hold a null name.
            this.PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            this.Direction = direction;
        }

        public override bool Equals(object? obj)
        {
            if (obj is SortDescription other)
            {
                return this.Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Names compare by ordinal string equality, so "Name" and "name" are different.
        /// </summary>
        public bool Equals(SortDescription other) => this.PropertyName == other.PropertyName && this.Direction == other.Direction;

        public override int GetHashCode() => HashCode.Combine(this.PropertyName, this.Direction);

        public static bool operator ==(SortDescription sd1, SortDescription sd2) => sd1.Equals(sd2);

        public static bool operator !=(SortDescription sd1, SortDescription sd2) => !(sd1 == sd2);
    }
}
