using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>Describe all from which an array may be re-created.
    /// Could be its ID, its name, or element type and number of element !
    /// </summary>
    internal class ArrayIdentification : IDisposable
    {
        public string Name;
        public string ID;
        public string UserVisibleTypeName;
        public string DimensionUserVisibleTypeName;
        public DataTypeKind ElementKind;
        public DataTypeBase AttachedDataType;
        public int StringLength;    ///< length of the character string if ElementKind is a CHARACTERSTRING of WCHARSTRING, or if the source contain the same information
        /// <summary>
        /// Each tuple holds one dimension's bound pair, in the order the dimensions are added.
        /// </summary>
        public List<Tuple<int, int>> Dimensions;

        /// <summary>
        /// Dimensions starts empty so callers can add bounds straight away.
        /// </summary>
        public ArrayIdentification()
        {
            Dimensions = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// After Dispose, Dimensions is null and any further use of it throws.
        /// </summary>
        public void Dispose()
        {
            Dimensions.Clear();
            Dimensions = null;
        }
    }
}
