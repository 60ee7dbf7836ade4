/*
 * Parses comma-separated index text of one to three integers into a fixed three-slot array, and
 * keeps a per-dimension maximum across several such strings. Assigning Form triggers the parsing,
 * so DimensionIndex and NumberOfDimensions reflect the last string assigned. GetMaxIndexWith
 * parses its argument through a temporary instance. ArrayCreationInformation separately holds a
 * type name, an index range and a flag.
 */
using System;
using System.Security;
using System.Diagnostics;

namespace JaldeMex.SymbolSharing.ConceptCCN
{
    [DebuggerDisplay("{DimensionIndex[0]}:{DimensionIndex[1]}:{DimensionIndex[2]}")]
    class ArrayElementIndex
    {
        private string _Form;
        private int _NumberOfDimensions;
        /// <summary>
        /// There are always three slots, and dimensions absent from the new text keep their earlier
        /// values, so assigning "4,5" then "2" leaves 2,5,0.
        /// </summary>
        public int[] DimensionIndex = new int[3];

        public int NumberOfDimensions
        {
            get { return _NumberOfDimensions; }
        }

        public string Form
        {
            get
            {
                return _Form;
            }
            set
            {
                _Form = value;
                // Parsing runs on every assignment and throws FormatException when the text is
                // invalid.
                GetArrayElementIndex();
            }
        }

        /// <summary>
        /// Raises each dimension of this index that NewIndexer exceeds. For example, 2,5 with 3,7
        /// gives 3,7.
        /// </summary>
        public void GetMaxIndexWith(string NewIndexer)
        {
            // The temporary starts at 0,0,0, so slots missing from NewIndexer compare as zero and
            // never raise anything; "3" against 2,5 gives 3,5.
            ArrayElementIndex NewElementIndexer = new ArrayElementIndex();
            NewElementIndexer.Form = NewIndexer;
            if (NewElementIndexer.DimensionIndex[0] > DimensionIndex[0])
            {
                DimensionIndex[0] = NewElementIndexer.DimensionIndex[0];
            }
            if (NewElementIndexer.DimensionIndex[1] > DimensionIndex[1])
            {
                DimensionIndex[1] = NewElementIndexer.DimensionIndex[1];
            }
            if (NewElementIndexer.DimensionIndex[2] > DimensionIndex[2])
            {
                DimensionIndex[2] = NewElementIndexer.DimensionIndex[2];
            }
        }
        //The Array index expression must have the following form
        // Index ::= Digit | Index "," Digit
        // Digit ::= "0" | "1" | ... | "9"
        // Index number can only be null or positive string
        private void GetArrayElementIndex()
        {
            string[] NumberStrings = _Form.Split(',');
            // Split always returns at least one element, so an empty string reaches TryParse and
            // throws.
            _NumberOfDimensions = NumberStrings.GetLength(0);
            if (_NumberOfDimensions > 0)
            {
                if (!int.TryParse(NumberStrings[0], out DimensionIndex[0]))
                    throw new System.FormatException("Invalid Array Dimensions [" + _Form + "]");
                if (_NumberOfDimensions > 1)
                {
                    if (!int.TryParse(NumberStrings[1], out DimensionIndex[1]))
                        throw new System.FormatException("Invalid Array Dimensions [" + _Form + "]");
                    if (_NumberOfDimensions > 2)
                    {
                        if (!int.TryParse(NumberStrings[2], out DimensionIndex[2]))
                            throw new System.FormatException("Invalid Array Dimensions [" + _Form + "]");
                        // With four or more parts, the first three slots are already overwritten
                        // when this throws.
                        if (_NumberOfDimensions > 3)
                            throw new System.FormatException("Not supported Array Dimensions [" + _Form + "]");
                    }
                }
            }
        }
    }

    class ArrayCreationInformation
    {
        public string TypeName;
        public int InitialIndex = 0;
        public int MaxIndex = 0;
        public bool Generated = false;        
    }
}
