using System.Collections.Generic;

namespace JaldeMex.SymbolSharing.OmronClipboard
{
    /// <summary>
    /// One dimension an array must have to match: its start index and its number of elements.
    /// </summary>
    class DimensionDefinition
    {
        public int StartIndex;
        public int Size;
    }

    /// <summary>
    /// Finds, among the data types of a link, an array that already has the element type, string length and
    /// dimensions asked for, so that arrays of the same shape share one data type.
    /// </summary>
    class ArrayMatcher
    {
        public DataTypeKind MatchingKind;
        public DataTypeBase MatchingComplexType;
        public int MatchingStringLength;
        public List<DimensionDefinition> MatchingDimensions = new List<DimensionDefinition>();

        /// <summary>
        /// Searches the list and its groups; null when no array matches.
        /// </summary>
        public ArrayDataType FindMatchingArray(DataTypeList InList)
        {
            foreach (DataTypeListItem Item in InList)
            {
                if (Item is DataTypesGroup Group)
                {
                    ArrayDataType Found = FindMatchingArray(Group.DataTypes);
                    if (Found != null)
                        return Found;
                }
                else if (Item is ArrayDataType Candidate && Matches(Candidate))
                {
                    return Candidate;
                }
            }
            return null;
        }

        private bool Matches(ArrayDataType Candidate)
        {
            if (Candidate.DataTypeKind != MatchingKind || Candidate.AttachedType != MatchingComplexType
                || Candidate.StringLength != MatchingStringLength || Candidate.Dimensions.Count != MatchingDimensions.Count)
                return false;
            int Index = 0;
            foreach (ArrayDimension Dimension in Candidate.Dimensions)
            {
                DimensionDefinition Wanted = MatchingDimensions[Index++];
                if (Dimension.StartIndex != Wanted.StartIndex || Dimension.Size != Wanted.Size)
                    return false;
            }
            return true;
        }
    }
}
