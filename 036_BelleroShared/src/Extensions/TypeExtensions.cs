using System;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Helpers over objects and their types: casts written as a call, default values and the
    /// Nullable/numeric checks that serialization and query building need.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// A plain cast written as a call, so it can end a chain: value.Cast&lt;T&gt;() is
        /// (T)value and throws InvalidCastException when the value is of another type.
        /// </summary>
        public static T Cast<T>(this object value)
        {
            return (T)value;
        }

        /// <summary>
        /// The value an unset field of this type holds: null for reference types and Nullable,
        /// zero / false / the all-zero struct for other value types.
        /// </summary>
        public static object GetDefaultValue(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// True for Nullable&lt;T&gt;, giving T; otherwise false and null.
        /// </summary>
        public static bool TryIsNullableType(this Type type, out Type underlyingType)
        {
            underlyingType = type == null ? null : Nullable.GetUnderlyingType(type);
            return underlyingType != null;
        }

        /// <summary>
        /// True for Nullable&lt;T&gt;.
        /// </summary>
        public static bool IsNullableType(this Type type)
        {
            return TryIsNullableType(type, out _);
        }

        /// <summary>
        /// True for the integral and floating point types and decimal, also when wrapped in
        /// Nullable; enums are not numeric here.
        /// </summary>
        public static bool IsNumeric(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return false;

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
