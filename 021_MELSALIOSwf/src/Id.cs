/*
 * Gives typed identifiers value equality: Equals, the == and != operators and GetHashCode all
 * compare Value ordinally, and Equals also requires the same runtime type.
 */
using System;

namespace MELSALIO.Swf
{
    /// <summary>
    /// Base of the typed identifiers: two ids are equal when they are of the same type and hold the same value.
    /// </summary>
    public abstract class Id : IId, IEquatable<Id>
    {
        protected Id()
        {
        }

        protected Id(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public bool Equals(Id other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // A DataBindingId and an id of another subclass holding the same string are unequal,
            // since their runtime types differ.
            return other.GetType() == GetType() && string.Equals(Value, other.Value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Id);
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0; two same-type ids with null Value are equal.
            return Value != null ? StringComparer.Ordinal.GetHashCode(Value) : 0;
        }

        public override string ToString()
        {
            return Value;
        }

        public static bool operator ==(Id left, Id right)
        {
            // Two null references are equal; a null left side never reaches Equals.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Id left, Id right)
        {
            return !(left == right);
        }
    }
}
