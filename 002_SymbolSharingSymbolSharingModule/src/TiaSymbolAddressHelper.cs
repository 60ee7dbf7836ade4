using Domain.Core.Common;
using JaldeMex.SymbolSharing;
using System;
using System.Linq;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Tia symbol address helper. 
    /// </summary>
    internal static class TiaSymbolAddressHelper
    {
        /// <summary>
        ///  Constant for Dot Operator
        /// </summary>
        public const string DotOperator = ".";

        /// <summary>
        ///  Constant for Opening Square Bracket
        /// </summary>
        public const string OpeningSquareBracket = "[";

        /// <summary>
        /// Get address for child symbols that are children of complex data types
        /// e.g.stSt[0].sBool, stSt.arrSt[0].sBool, stSt.sBool
        /// </summary>
        /// <param name="symbol">The symbol object.</param>
        /// <param name="childName">Full name of the child data.</param>
        /// <returns>Address string for the given child</returns>
        public static string GetAddressForLocatedChildSymbol(Symbol symbol, string childName)
        {
            // subSymbol is dereferenced below without a null check, so it has to exist for
            // childName.
            SymbolBase subSymbol = SymbolDataReader.GetSubSymbolBase(symbol, childName);

            // Handling for Array of Stuct 
            var isSymbolVariable = subSymbol.AttachedType?.Kind == ComplexDataTypeKind.ARRAY;
            // The array path runs only when the sub-symbol is an array and the child name contains
            // an index, for example "stSt[0].sBool".
            if (isSymbolVariable && childName.Contains(OpeningSquareBracket))
            {
                if (BuildAddressStringForArrayVariables(childName, subSymbol, out string variableArrayString, out string addressString))
                {
                    return addressString;
                }
                else
                {
                    // When no member follows the index, the address is the array address plus the
                    // index text, for example base + "[0]".
                    return subSymbol.Address.UnlocatedAddress.Name + variableArrayString;
                }
            }
            else if ((subSymbol.AttachedType != null && CheckSymbolDataTypeKind(subSymbol.AttachedType.Kind)) || CheckSymbolDataTypeKind(symbol.AttachedType.Kind))
            {
                return subSymbol.Address.UnlocatedAddress.Name;
            }

            // An empty string means no address could be built for this child.
            return string.Empty;
        }

        /// <summary>
        /// Check if the DataType is STRUCTURE or ARRAY or FUNCTION_BLOCK
        /// </summary>
        /// <param name="kind">The complex data type kind.</param>
        /// <returns>true if is the complex data type is Structure or Array or Function Block, otherwise false</returns>
        private static bool CheckSymbolDataTypeKind(ComplexDataTypeKind kind)
        {
            return kind == ComplexDataTypeKind.STRUCTURE || kind == ComplexDataTypeKind.ARRAY || kind == ComplexDataTypeKind.FUNCTION_BLOCK;
        }

        /// <summary>
        /// Build the Address string for 'Array of Structure' variables. 
        /// e.g: stSt[0].sBool
        /// </summary>
        /// <param name="variableName">Name of the variable, to form the Address String</param>
        /// <param name="subSymbol">The sub symbol.</param>
        /// <param name="variableArrayString">The variable array string.</param>
        /// <param name="address">The address.</param>
        /// <returns>true if parent name is found, otherwise false</returns>
        private static bool BuildAddressStringForArrayVariables(string variableName, SymbolBase subSymbol, out string variableArrayString, out string address)
        {
            string parentName = string.Empty;
            // Keeps everything from the first '[', so "stSt[0].sBool" gives "[0].sBool".
            variableArrayString = variableName.Substring(variableName.IndexOf(OpeningSquareBracket, StringComparison.OrdinalIgnoreCase));
            if (variableArrayString.Contains(DotOperator))
            {
                // "[0].sBool" splits into "[0]" and "sBool"; each part is resolved in turn, and
                // parentName carries the previous member name into the next lookup.
                string[] variableArray = variableArrayString.Split('.');
                variableArrayString = string.Empty;

                // attachedType is carried by ref through the loop, so each step resolves against
                // the type reached by the step before.
                DataTypeBase attachedType = null;
                foreach (var childName in variableArray)
                {
                    if (!childName.Contains(OpeningSquareBracket))
                    {
                        // The trailing dot is removed before the next part is added, so a resolved
                        // address is joined straight onto what came before it.
                        variableArrayString = variableArrayString.TrimEnd('.');
                        variableArrayString += GetSubSymbolAddress(subSymbol, childName, parentName, ref attachedType) + DotOperator;
                        parentName = childName;
                    }
                    else
                    {
                        if (!childName.StartsWith(OpeningSquareBracket, StringComparison.OrdinalIgnoreCase))
                        {
                            // For a part like "arrSt[2]", the name before the last '[' is resolved
                            // and the index text is appended after it.
                            var typeName = childName.Substring(0, childName.LastIndexOf('['));
                            var addr = GetSubSymbolAddress(subSymbol, typeName, parentName, ref attachedType);
                            variableArrayString = variableArrayString.TrimEnd('.') + addr + childName.Substring(childName.IndexOf(OpeningSquareBracket, StringComparison.CurrentCulture));
                            parentName = typeName;
                        }
                        else
                        {
                            // Pure index parts such as "[0]" are copied through unchanged,
                            // followed by a dot.
                            variableArrayString += childName + DotOperator;
                        }
                    }
                }

                // The trailing dot is trimmed once more, so the result never ends with a
                // separator.
                address = subSymbol.Address.UnlocatedAddress.Name + variableArrayString.TrimEnd('.');
                return true;
            }

            address = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets the address from complex types.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="attachedType">The attached type.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <param name="attachedTypeName">The attached type name.</param>
        /// <returns>true if parent address is found, otherwise false</returns>
        private static bool GetAddressFromComplexTypes(string typeName, ref DataTypeBase attachedType, string parentName, out string attachedTypeName)
        {
            // Recurses through arrays, structures and function blocks; attachedType is updated in
            // place as the walk goes deeper.
            switch (attachedType)
            {
                case ArrayDataType array:
                    (bool retVal, string addressName) = GetAttachedTypeNameForComplexArray(typeName, ref attachedType, array);
                    attachedTypeName = addressName;
                    return retVal;

                case StructureDataType structure:
                    (bool result, string name) = GetAttachedTypeNameForComplexStructure(typeName, ref attachedType, parentName, structure);
                    attachedTypeName = name;
                    return result;

                // A function block matches only when one of its field lists holds a field named
                // typeName.
                case FunctionBlockDataType function when CreateSubSymbolAddressForFunctionBlock(typeName, function, out string subSymbolAddress):
                    attachedTypeName = subSymbolAddress;
                    return true;
            }

            attachedTypeName = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets the attached type name for complex structure.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="attachedType">The attached type.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <param name="structure">The structure.</param>
        /// <returns>attachedTypeName</returns>
        private static (bool retVal, string attachedTypeName) GetAttachedTypeNameForComplexStructure(string typeName, ref DataTypeBase attachedType, string parentName, StructureDataType structure)
        {
            string attachedTypeName = string.Empty;
            foreach (object child in structure.Fields)
            {
                if (child is Field field)
                {
                    // Matching the parent field comes first: its type replaces attachedType, and
                    // typeName is then searched inside it with an empty parent name.
                    if (field.Name == parentName)
                    {
                        attachedType = field.AttachedType;
                        return (GetAddressFromComplexTypes(typeName, ref attachedType, string.Empty, out attachedTypeName), attachedTypeName);
                    }

                    if (field?.Name == typeName)
                    {
                        attachedTypeName = (child as Field)?.Address.UnlocatedAddress.Name;
                        return (true, attachedTypeName);
                    }
                }
            }

            return (false, attachedTypeName);
        }

        /// <summary>
        /// Gets the attached type name for complex array.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="attachedType">The attached type.</param>
        /// <param name="array">The array.</param>
        /// <returns>returns boolean value and attachedTypeName</returns>
        private static (bool retVal, string attachedTypeName) GetAttachedTypeNameForComplexArray(string typeName, ref DataTypeBase attachedType, ArrayDataType array)
        {
            var attachedTypeName = string.Empty;
            // A match on the element type name returns that name itself as the address part.
            if (string.Equals(array.AttachedType?.Name, typeName, StringComparison.OrdinalIgnoreCase))
            {
                attachedTypeName = array.AttachedType?.Name;
                return (true, attachedTypeName);
            }
            else if (string.Equals(array.FullName, typeName, StringComparison.OrdinalIgnoreCase))
            {
                // A match on the array's own name contributes an empty address part.
                return (true, string.Empty);
            }

            switch (array.DataTypeKind)
            {
                case DataTypeKind.STRUCTURE:
                case DataTypeKind.FUNCTION_BLOCK:
                    attachedType = array.AttachedType;
                    return (GetAddressFromComplexTypes(typeName, ref attachedType, string.Empty, out attachedTypeName), attachedTypeName);

                default:
                    return (false, attachedTypeName);
            }
        }

        /// <summary>
        /// Creates the subsymbol address for functionblock.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="structure">Function block structure.</param>
        /// <param name="subSymbolAddress">The sub symbol address.</param>
        /// <returns>true if subsymbol address is found, otherwise false</returns>
        private static bool CreateSubSymbolAddressForFunctionBlock(string typeName, FunctionBlockDataType structure, out string subSymbolAddress)
        {
            // The lists are searched in order: inputs, outputs, in-outs, then parameters; the
            // first match wins.
            if (SubSymbolAddressForFunctionBlock(typeName, structure.InputFields, out subSymbolAddress) ||
                SubSymbolAddressForFunctionBlock(typeName, structure.OutputFields, out subSymbolAddress) ||
                SubSymbolAddressForFunctionBlock(typeName, structure.InOutFields, out subSymbolAddress) ||
                SubSymbolAddressForFunctionBlock(typeName, structure.Parameters, out subSymbolAddress))
            {
                return true;
            }

            subSymbolAddress = string.Empty;
            return false;
        }

        /// <summary>
        /// Subsymbol address for function block.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="fields">The field list.</param>
        /// <param name="subSymbolAddress">The sub symbol address.</param>
        /// <returns>true if the unlocated address name for FB is found, otherwise false</returns>
        private static bool SubSymbolAddressForFunctionBlock(string typeName, FieldList fields, out string subSymbolAddress)
        {
            foreach (object items in fields)
            {
                if (GetUnlocatedAddressName(typeName, items, out string unlocatedAddressName))
                {
                    subSymbolAddress = unlocatedAddressName;
                    return true;
                }
            }

            subSymbolAddress = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets the name of the unlocated address.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="structElem">The struct elem.</param>
        /// <param name="subSymbolAddress">The sub symbol address.</param>
        /// <returns>true if the unlocated address name match is found, otherwise false</returns>
        private static bool GetUnlocatedAddressName(string typeName, object structElem, out string subSymbolAddress)
        {
            if ((structElem as Field)?.Name == typeName)
            {
                subSymbolAddress = (structElem as Field)?.Address.UnlocatedAddress.Name;
                return true;
            }

            subSymbolAddress = string.Empty;
            return false;
        }

        /// <summary>
        /// Gets the sub symbol address.
        /// </summary>
        /// <param name="subSymbol">The sub symbol.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <param name="attachedType">The attached type.</param>
        /// <returns>The address value</returns>
        private static string GetSubSymbolAddress(SymbolBase subSymbol, string typeName, string parentName, ref DataTypeBase attachedType)
        {
            // attachedType is taken from the first child sub-symbol only while it is still null,
            // so later children do not replace it.
            if (subSymbol?.SubSymbols != null)
            {
                foreach (SubSymbol childSubSymbol in subSymbol.SubSymbols)
                {
                    if (attachedType == null)
                    {
                        attachedType = childSubSymbol.AttachedType;
                    }

                    if (GetAddressFromComplexTypes(typeName, ref attachedType, parentName, out var attachedTypeName))
                    {
                        return attachedTypeName;
                    }
                }
            }

            // If nothing matches, this falls back to the sub-symbol's own address, which is null
            // when subSymbol is null.
            return subSymbol?.Address.UnlocatedAddress.Name;
        }
    }
}
