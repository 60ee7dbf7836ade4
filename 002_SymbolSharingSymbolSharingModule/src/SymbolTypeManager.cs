using Domain.Core.Common;
using JaldeMex.SymbolSharing;
using System;
using System.Collections.Generic;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Maps the symbol file data type with Control Expert Data Types.
    /// </summary>
    internal static class SymbolTypeManager
    {
        #region Constants

        /// <summary>
        /// data type constant for numerical based time data field i.e DT
        /// </summary>
        public const string DTDT = "DT";

        /// <summary>
        /// data type constant for tiarakind time data field for TOD_TIME
        /// </summary>
        public const string DTTOD = "TOD";

        /// <summary>
        /// The symbol type conversion dictionary
        /// </summary>
        private static readonly Dictionary<DataTypeKind, VariableTypes> SymbolTypeConversionDictionary = new Dictionary<DataTypeKind, VariableTypes>()
        {
            { DataTypeKind.BOOL, VariableTypes.BOOL },
            { DataTypeKind.BYTE, VariableTypes.USINT },
            { DataTypeKind.SINT, VariableTypes.SINT },
            { DataTypeKind.INT, VariableTypes.INT },
            { DataTypeKind.DINT, VariableTypes.DINT },
            { DataTypeKind.LINT, VariableTypes.LINT },
            { DataTypeKind.UINT, VariableTypes.UINT },
            { DataTypeKind.UDINT, VariableTypes.UDINT },
            { DataTypeKind.ULINT, VariableTypes.ULINT },
            { DataTypeKind.REAL, VariableTypes.REAL },
            { DataTypeKind.LREAL, VariableTypes.LREAL },
            { DataTypeKind.STRING, VariableTypes.STRING },
            { DataTypeKind.WSTRING, VariableTypes.WSTRING },
            { DataTypeKind.TIME, VariableTypes.TIME },
            { DataTypeKind.DT, VariableTypes.DATE_AND_TIME },
            { DataTypeKind.DATE, VariableTypes.DATE },
            { DataTypeKind.TOD, VariableTypes.TIME_OF_DAY }
        };

        #endregion

        #region Public methods

        /// <summary>
        /// Get variable Type from the symbol DataType Kind
        /// </summary>
        /// <param name="dataTypeKind">symbol dataType Kind</param>
        /// <param name="dataTypeName">dataType Name</param>
        /// <returns>
        /// Variable supported type
        /// </returns>      
        internal static VariableTypes GetTypeFromSymbolDataTypeKind(DataTypeKind dataTypeKind, string dataTypeName)
        {
            // For these kinds, the type name in the file takes precedence, so a name like "DT" or
            // a matching VariableTypes name overrides the kind mapping.
            switch (dataTypeKind)
            {
                case DataTypeKind.POINTER:
                    return VariableTypes.Unknown;
                case DataTypeKind.USINT:
                case DataTypeKind.UINT:
                case DataTypeKind.UDINT:
                case DataTypeKind.ULINT:
                case DataTypeKind.TIME:
                case DataTypeKind.DATE:
                case DataTypeKind.TOD:
                case DataTypeKind.DT:
                case DataTypeKind.STRUCTURE:
                    var customType = GetVariableTypeFromDataTypeName(dataTypeName);
                    if (customType != VariableTypes.Unknown)
                    {
                        return customType;
                    }
                    // If the name gives no type, the kind is mapped through the dictionary;
                    // STRUCTURE has no entry there and ends as Unknown (LTIME is the engine's TIME kind).
                    break;
            }

            // Kinds with no entry, for example POINTER, map to Unknown instead of throwing.
            return SymbolTypeConversionDictionary.TryGetValue(dataTypeKind, out VariableTypes supportedScalarTypes) ? supportedScalarTypes : VariableTypes.Unknown;
        }

        /// <summary>
        /// Gets the datatype from string dataTypeName
        /// </summary>
        /// <param name="dataTypeName">The dataType name.</param>
        /// <returns>The VariableType</returns>
        private static VariableTypes GetVariableTypeFromDataTypeName(string dataTypeName)
        {
            // Compared case-sensitively, so "dt" does not match here and goes on to Enum.TryParse.
            if (string.Compare(dataTypeName, DTDT, StringComparison.Ordinal) == 0)
            {
                return VariableTypes.DATE_AND_TIME;
            }
            else if (string.Compare(dataTypeName, DTTOD, StringComparison.Ordinal) == 0)
            {
                return VariableTypes.TIME_OF_DAY;
            }

            // Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric strings,
            // so "3" parses to whichever member has the value 3.
            if (!Enum.TryParse(dataTypeName, out VariableTypes customerTypeName))
            {
                return VariableTypes.Unknown;
            }

            return customerTypeName;
        }

        #endregion
    }
}
