/*
 * Identifies an object type by an ObjectType value and an optional subtype name, and converts it
 * to and from the text form "Type" or "Type.SubType". Keys are built through Create, which
 * FromTypeString also uses, so empty subtypes are always normalized. ToTypeString writes the text
 * form, and FromTypeString parses it back into an equal key.
 */
using System;

namespace Domain.Core.Common
{
    public readonly struct TypeKey : IEquatable<TypeKey>
    {
        public ObjectType ObjectType { get; }
        public string SubTypeName { get; }

        private TypeKey(ObjectType objectType, string subTypeName)
        {
            this.ObjectType = objectType;
            // An empty subtype becomes null, so Create(t, "") equals Create(t).
            this.SubTypeName = string.IsNullOrEmpty(subTypeName) ? null : subTypeName;
        }

        public override bool Equals(object? obj)
        {
            if (obj is TypeKey other)
            {
                return this.Equals(other);
            }

            return false;
        }

        public bool Equals(TypeKey other) => this.ObjectType == other.ObjectType && this.SubTypeName == other.SubTypeName;

        public static bool operator ==(TypeKey left, TypeKey right) => left.Equals(right);

        public static bool operator !=(TypeKey left, TypeKey right) => !(left == right);

        public override int GetHashCode() => HashCode.Combine(this.ObjectType, this.SubTypeName);

        public static TypeKey Create(ObjectType objectType, string subTypeName = null)
        {
            return new TypeKey(objectType, subTypeName);
        }

        public string ToTypeString()
        {
            if (this.SubTypeName == null)
            {
                return this.ObjectType.ToString();
            }

            return this.ObjectType.ToString() + "." + this.SubTypeName;
        }

        public static TypeKey FromTypeString(string typeFullName)
        {
            if (typeFullName == null)
            {
                throw new ArgumentNullException(nameof(typeFullName));
            }

            // Only the first dot splits, so "A.b.c" gives the subtype "b.c".
            var dotIndex = typeFullName.IndexOf('.');

            // A leading dot leaves no type name, so the input is rejected.
            if (dotIndex == 0)
            {
                throw new FormatException($"Invalid Type Key format.");
            }

            string objectTypeName;
            string subTypeName;

            if (dotIndex >= 0)
            {
                objectTypeName = typeFullName.Substring(0, dotIndex);
                // A trailing dot, as in "A.", gives an empty subtype that Create turns into null,
                // which is the same key as "A".
                subTypeName = typeFullName.Substring(dotIndex + 1);
            }
            else
            {
                objectTypeName = typeFullName;
                subTypeName = null!;
            }

            // Enum.TryParse here is case-sensitive and also accepts numeric text such as "3".
            if (Enum.TryParse<ObjectType>(objectTypeName, out var objectType) == false)
            {
                throw new FormatException($"Invalid Object Type Name.");
            }

            return TypeKey.Create(objectType, subTypeName);
        }

        public override string ToString() => this.ToTypeString();
    }
}
