using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// One dimension an array must have to match: its first index and its number of elements.
    /// </summary>
    public class DimensionDefinition
    {
        public int StartIndex;
        public int Size;
    }

    /// <summary>
    /// Finds, among the existing data types, an array of the same element kind, element type, string length and
    /// dimensions, so that an array found again in the source is reused instead of created a second time.
    /// </summary>
    public class ArrayMatcher
    {
        public DataTypeKind MatchingKind;
        public DataTypeBase MatchingComplexType;
        public int MatchingStringLength;
        public List<DimensionDefinition> MatchingDimensions = new List<DimensionDefinition>();

        /// <summary>
        /// Returns the first matching array, marked as updated so that the update keeps it, or null when none matches.
        /// </summary>
        public DataTypeBase FindMatchingArray(Dictionary<string, ExistingDataType> InExistingDataTypes)
        {
            foreach (ExistingDataType AnExistingDataType in InExistingDataTypes.Values)
            {
                ArrayDataType AnArray = AnExistingDataType.TheDataType as ArrayDataType;
                if (AnArray != null && Matches(AnArray))
                {
                    AnExistingDataType.HasBeenUpdated = true;
                    return AnArray;
                }
            }

            return null;
        }

        private bool Matches(ArrayDataType TheArray)
        {
            if (TheArray.DataTypeKind != MatchingKind || TheArray.AttachedType != MatchingComplexType
                || TheArray.StringLength != MatchingStringLength || TheArray.NumberOfDimensions != MatchingDimensions.Count)
            {
                return false;
            }

            // Dimensions are compared in order: [0..9, 1..3] does not match [1..3, 0..9].
            for (int Index = 0; Index < MatchingDimensions.Count; Index++)
            {
                if (TheArray.Dimensions[Index].StartIndex != MatchingDimensions[Index].StartIndex
                    || TheArray.Dimensions[Index].Size != MatchingDimensions[Index].Size)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
