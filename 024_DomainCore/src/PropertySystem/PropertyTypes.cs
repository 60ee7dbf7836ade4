/*
 * Answers questions about type names given as strings. It uses two case-insensitive, read-only
 * name sets built once during static initialisation from the names of the PrimitiveType enum.
 * PredefinedTypes adds five structural type names to the primitive names. Other helpers turn a
 * name into a PrimitiveType, either directly or through an enum definition store or
 * PrimitiveValueConverter. They then test whether the name is numeric, a range type or "Struct".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public static class PropertyTypes
    {
        public static ICollection<string> PrimitiveTypes { get; } = GetPrimitiveTypes();
        /// <summary>
        /// This set includes every PrimitiveType name, so IsPredefinedType("Int32") is true.
        /// StructType is not in it.
        /// </summary>
        public static ICollection<string> PredefinedTypes { get; } = GetPredefinedTypes();
       

        public const string StructType = "Struct";
        public const string ScriptBlockType = "ScriptBlock";
        public const string AttachedScriptBlockType = "AttachedScriptBlock";
        public const string AttachedActionScriptBlockType = "AttachedActionScriptBlock";
        public const string PointsType = "Points";
        public const string PipePointsType = "PipePoints";

        /// <summary>
        /// Primitive types
        /// </summary>
        public const string AnyPrimitive = "AnyPrimitive";
        public const string NumericTypes = "NumericTypes";
        /// <summary>
        /// The set ignores case, so "points" matches PointsType. A null name throws instead of
        /// returning false.
        /// </summary>
        public static bool IsPredefinedType(string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            return PredefinedTypes.Contains(typeName);
        }
        public static bool IsPrimitiveType(string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            return PrimitiveTypes.Contains(typeName);
        }

        /// <summary>
        /// Enum names are tried first, and that match is case-sensitive. Otherwise the name is
        /// looked up as an enum definition. The runtime type of its first non-null value decides
        /// the result: for example, an enum whose values are ints maps through the Type-based
        /// ToPrimitiveType extension. An unknown definition, or one with no non-null values, gives
        /// None.
        /// </summary>
        public static PrimitiveType TryConvertToPrimitiveType(string propertyType, IEnumDefinitionStore enumDefinitionStore)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }

            if (enumDefinitionStore == null)
            {
                throw new ArgumentNullException(nameof(enumDefinitionStore));
            }

            if (Enum.TryParse(propertyType, out PrimitiveType value))
            {
                return value;
            }

            var propertyTypeValue = enumDefinitionStore.GetEnumDefinition(propertyType);
            var enumValueType = propertyTypeValue?.ValueDefinitions.FirstOrDefault(e => e.Value != null)?.Value;
            return enumValueType?.GetType().ToPrimitiveType() ?? PrimitiveType.None;
        }

        public static bool IsStruct(string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            // Matches "Struct" in any letter case, for example "STRUCT".
            return StructType.Equals(typeName, StringComparison.OrdinalIgnoreCase);
        }

        private static ICollection<string> GetPrimitiveTypes()
        {
            var primitiveTypes = Enum.GetNames(typeof(PrimitiveType)).ToList();

            return ToImmutableSet(primitiveTypes);
        }

        private static ICollection<string> GetPredefinedTypes()
        {
            string[] predefinedTypes =
            {
                PointsType,
                PipePointsType,
                ScriptBlockType,
                AttachedScriptBlockType,
                AttachedActionScriptBlockType
            };

            var allTypes = Enum.GetNames(typeof(PrimitiveType))
                .Concat(predefinedTypes);

            return ToImmutableSet(allTypes);
        }

        /// <summary>
        /// The OrdinalIgnoreCase comparer makes Contains ignore case, and wrapping the set in
        /// ImmutableCollection keeps callers from changing it.
        /// </summary>
        private static ICollection<string> ToImmutableSet(IEnumerable<string> items)
        {
            // Create a case-insensitive HashSet and seal it into an ImmutableCollection so
            // calls like `PrimitiveTypes.Contains("int")` behave consistently with ICollection<string>.
            return new ImmutableCollection<string>(new HashSet<string>(items, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// If PrimitiveValueConverter cannot convert the name, the result is false and no exception
        /// is thrown.
        /// </summary>
        public static bool IsNumeric(string propertyType)
        {
            // Convert to PrimitiveType and check that it's an integer or decimal numeric type.
            return PrimitiveValueConverter.TryConvert(propertyType, out PrimitiveType primitiveType) && IsNumeric(primitiveType);
        }

        /// <summary>
        /// This test depends on the order in which PrimitiveType members are declared: every member
        /// declared from SByte to Decimal counts as numeric.
        /// </summary>
        public static bool IsNumeric(PrimitiveType primitiveType)
        {
            // Check range that ideally resembles integer & decimal PrimitiveType.
            return primitiveType >= PrimitiveType.SByte && primitiveType <= PrimitiveType.Decimal;
        }

        /// <summary>
        /// True for numeric types and for the four date and time kinds; a name that does not
        /// convert gives false.
        /// </summary>
        public static bool IsRangeProperty(string propertyType)
        {
            if (PrimitiveValueConverter.TryConvert(propertyType, out PrimitiveType primitiveType))
            {
                if (IsNumeric(primitiveType))
                {
                    return true;
                }

                if (primitiveType == PrimitiveType.DateTime || primitiveType is PrimitiveType.Date or PrimitiveType.Time or PrimitiveType.TimeOfDay)
                {
                    return true;
                }
            }

            return false;
        }


    }
}
