/*
 * Immutable description of a variable source: an array flag, a primitive type, a data type, a
 * dimension string and, optionally, its properties.
 */
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    internal class VariableSourceInfo
    {
        public VariableSourceInfo(bool isArray, PrimitiveType primitiveType, string dataType, string dimension)
        {
            IsArray = isArray;
            PrimitiveType = primitiveType;
            DataType = dataType;
            Dimension = dimension;
        }

        /// <summary>
        /// The shorter constructor above leaves Properties null.
        /// </summary>
        public VariableSourceInfo(bool isArray, PrimitiveType primitiveType, string dataType, string dimension, PropertyInfoCollection properties)
        {
            IsArray = isArray;
            PrimitiveType = primitiveType;
            DataType = dataType;
            Dimension = dimension;
            Properties = properties;
        }

        public string DataType { get; }

        public bool IsArray { get; }
        
        public PrimitiveType PrimitiveType { get; }

        public string Dimension { get; }

        public PropertyInfoCollection Properties { get; }

        public bool IsSingleDimension
        {
            // For example, "10" counts as single-dimension and "10,5" does not. Null or empty
            // gives false.
            get { return !string.IsNullOrEmpty(Dimension) && !Dimension.Contains(","); }
        }
    }
}
