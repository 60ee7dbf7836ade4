using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.CsvBasicFormat
{
    /// <summary>
    /// Type mapping element => Types used in usr CVS adn internal Data Model
    /// </summary>
    [DebuggerDisplay("{OriginTypeName}:{InternalTypeKind}|Default={DefaultValue}")]
    public class TypeMapping
    {
        public string OriginTypeName;
        public DataTypeKind InternalTypeKind;
        public string DefaultValue;
    }

    /// <summary>
    /// Mapping list : defined on each kind of connection from origin to target or internal D.M ( atype X is user: BOOL => Type X is :EBOOL)
    /// </summary>
    public class TypeMappingList : System.Collections.Generic.List<TypeMapping>
    {
        public bool ArrayInType;
        public bool StringLengthInType;
        public bool UnicodeStringSupport;
        public bool ComplexDataTypeSupport;
        public bool TypeFromAddress;
        public bool NameFromAddress;
        public Int32 StringDefaultLength;

        /// <summary>
        /// Return the Type Kind => Don't Create a type ! Only Kind
        /// </summary>
        /// <param name="UserType">User Type string</param>
        /// <returns>DataTypeKind initialized</returns>
        public DataTypeKind GetInternalTypeMappedTo(String UserType)
        {
            // Linear search using exact, case-sensitive comparison; the first matching entry wins
            // when names repeat.
            foreach (TypeMapping TheMap in this)
            {
                if (TheMap.OriginTypeName == UserType)
                {
                    return TheMap.InternalTypeKind;
                }
            }
            // NoneByDefault signals an unmapped user type rather than throwing.
            return DataTypeKind.NoneByDefault;
        }

        /// <summary>
        /// Direct access by type Name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public TypeMapping this[String Name]
        {
            get
            {
                foreach (TypeMapping TheMap in this)
                {
                    // Looks up by the internal kind's first declared enum name, not by
                    // OriginTypeName, e.g. "Bit" rather than the user's "BOOL".
                    if (TheMap.InternalTypeKind.PrimaryName() == Name)
                    {
                        return TheMap;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Direct access by DataType
        /// </summary>
        /// <param name="Kind"></param>
        /// <returns></returns>
        public TypeMapping this[DataTypeKind Kind]
        {
            get
            {
                foreach (TypeMapping TheMap in this)
                {
                    // Returns the first mapping for this kind; when several user types map to one
                    // kind, only the first is reachable here.
                    if (TheMap.InternalTypeKind == Kind)
                    {
                        return TheMap;
                    }
                }
                return null;
            }
        }
    }
}
