/*
 * Immutable outcome of a value conversion: whether it succeeded, the resulting value and its
 * PrimitiveType.
 */
using System;

namespace Domain.Core.Common
{
    public readonly struct ValueConversionResult : IEquatable<ValueConversionResult>
    {
        public ValueConversionResult(bool isConverted, PrimitiveType? primitiveType, object convertedValue)
        {
            // Success also needs a type, so (true, null, 5) reports IsConverted as false.
            this.IsConverted = isConverted && primitiveType != null;
            this.ConvertedValue = convertedValue;
            this.PrimitiveType = primitiveType;
        }

        public bool IsConverted { get; }
        public object ConvertedValue { get; }
        public PrimitiveType? PrimitiveType { get; }

        public override bool Equals(object? obj)
        {
            if (obj is ValueConversionResult other)
            {
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// ConvertedValue is compared by reference, so two results holding separately boxed 5s are
        /// not equal, even though the hash is computed from the value.
        /// </summary>
        public bool Equals(ValueConversionResult other) => this.IsConverted == other.IsConverted &&
                (this.ConvertedValue == other.ConvertedValue) &&
                this.PrimitiveType == other.PrimitiveType;

        public override int GetHashCode() => HashCode.Combine(this.IsConverted, this.ConvertedValue, this.PrimitiveType);

        public static bool operator ==(ValueConversionResult left, ValueConversionResult right) => left.Equals(right);

        public static bool operator !=(ValueConversionResult left, ValueConversionResult right) => !(left == right);
    }
}
