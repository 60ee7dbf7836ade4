using Domain.Core.VariableManagement;
using JaldeMex.SymbolSharing;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SymbolSharing.SymbolSharingModule
{
    /// <summary>
    /// Works out the internal address of an unlocated symbol of an XVM (Unity Pro) link, or of one
    /// of its members, in the form "[base] {offset}" that array symbols are given. A member lies in
    /// the symbol's block: a structure or function-block field adds the field's offset, and an
    /// array element adds its position times the element size, both as the link's types give them.
    /// </summary>
    internal class XvmSymbolAddressHelper
    {
        /// <summary>
        /// A member name step: ".Field" or an element index such as "[2]" or "[1,0]".
        /// </summary>
        private static readonly Regex MemberStep = new Regex(@"\.([^.\[]+)|\[([^\]]+)\]");

        /// <summary>
        /// Initializes a new instance of the <see cref="XvmSymbolAddressHelper"/> class.
        /// </summary>
        /// <param name="variableTypes">The types collected so far. The offsets and sizes come from
        /// the link's own types, which carry them as the file gives them.</param>
        public XvmSymbolAddressHelper(IList<VariableType> variableTypes)
        {
        }

        /// <summary>
        /// Gets the internal address of the symbol (childName is its own name) or of its member
        /// childName, such as "Sym.Field", "Sym[3]" or "Sym[1].Field". The flag is true when a
        /// member inside the symbol was addressed, which the checksum reports as a use of complex
        /// types. An empty address means the symbol has no internal address or the member can't be
        /// placed (an unknown field, an index out of range or an element type with no size).
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="childName">The symbol's name or the full name of the member.</param>
        /// <param name="variableType">The symbol's variable type.</param>
        /// <param name="index">The member's position among the symbol's members.</param>
        /// <returns>The address, and whether a member was addressed.</returns>
        public (string, bool) GetUnlocatedAddress(Symbol symbol, string childName, VariableType variableType, int index)
        {
            UnlocatedAddress address = symbol.Address.UnlocatedAddress;
            if (address == null || !address.InternalAddressing)
            {
                return (string.Empty, false);
            }

            string memberPath = childName != null && childName.StartsWith(symbol.Name, System.StringComparison.Ordinal)
                ? childName.Substring(symbol.Name.Length)
                : string.Empty;
            long offset = address.Offset;
            DataTypeBase type = symbol.AttachedType;
            int position = 0;
            foreach (Match step in MemberStep.Matches(memberPath))
            {
                // The steps must cover the whole name, so a name the pattern can't read is not
                // placed.
                if (step.Index != position)
                {
                    return (string.Empty, false);
                }

                position += step.Length;
                long memberOffset;
                if (step.Groups[1].Success ? !TryGetFieldOffset(type, step.Groups[1].Value, out memberOffset, out type) : !TryGetElementOffset(type, step.Groups[2].Value, out memberOffset, out type))
                {
                    return (string.Empty, false);
                }

                offset += memberOffset;
            }

            if (position != memberPath.Length)
            {
                return (string.Empty, false);
            }

            return ("[" + address.Base.ToString(CultureInfo.InvariantCulture) + "] {" + offset.ToString(CultureInfo.InvariantCulture) + "}", position > 0);
        }

        private static bool TryGetFieldOffset(DataTypeBase type, string fieldName, out long offset, out DataTypeBase fieldType)
        {
            Field field = null;
            if (type is StructureDataType structure)
            {
                field = structure.Fields.FindFieldByName(fieldName);
            }
            else if (type is FunctionBlockDataType functionBlock)
            {
                field = functionBlock.InputFields.FindFieldByName(fieldName)
                    ?? functionBlock.OutputFields.FindFieldByName(fieldName)
                    ?? functionBlock.InOutFields.FindFieldByName(fieldName)
                    ?? functionBlock.Parameters.FindFieldByName(fieldName);
            }

            offset = field?.Address.UnlocatedAddress?.Offset ?? 0;
            fieldType = field?.AttachedType;
            return field != null;
        }

        /// <summary>
        /// Places an element by its indexes, the last index running fastest. The element size is
        /// the element type's extern size, or for basic elements the array's size over its element
        /// count.
        /// </summary>
        private static bool TryGetElementOffset(DataTypeBase type, string indexes, out long offset, out DataTypeBase elementType)
        {
            offset = 0;
            elementType = null;
            var array = type as ArrayDataType;
            string[] values = indexes.Split(',');
            if (array == null || values.Length != array.Dimensions.Count)
            {
                return false;
            }

            List<ArrayDimension> dimensions = array.Dimensions.Cast<ArrayDimension>().OrderBy(d => d.Order).ToList();
            long position = 0;
            long count = 1;
            for (int i = 0; i < dimensions.Count; i++)
            {
                if (!int.TryParse(values[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ||
                    value < dimensions[i].StartIndex || value > dimensions[i].EndIndex)
                {
                    return false;
                }

                position = (position * dimensions[i].Size) + (value - dimensions[i].StartIndex);
                count *= dimensions[i].Size;
            }

            long elementSize = array.AttachedType != null ? array.AttachedType.ExternDataSize : array.ExternDataSize / count;
            if (elementSize <= 0)
            {
                return false;
            }

            offset = position * elementSize;
            elementType = array.AttachedType;
            return true;
        }
    }
}
