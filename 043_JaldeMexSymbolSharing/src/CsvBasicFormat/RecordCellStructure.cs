using System;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing.CsvBasicFormat
{
    /// <summary>
    /// Manage a dedicated Cell Element
    /// </summary>
    public class RecordCell
    {
        /// <summary>
        /// Order is the zero-based index of this column in a row's Items array.
        /// </summary>
        public short Order;
        public string HeaderText;
        public RecordCellType CellType;
    }

    /// <summary>
    /// List of cell (used to build a row)
    /// </summary>
    public class RecordCelllist : List<RecordCell>
    {
        /// <summary>
        /// Find a cell of a given type
        /// </summary>
        /// <param name="WithType">Cell Type</param>
        /// <returns>null if not find any</returns>
        public RecordCell FindByType(RecordCellType WithType)
        {
            // Returns the first cell of the given type; a duplicate type later in the list is
            // never found.
            foreach (var Cell in this)
            {
                if (Cell.CellType == WithType)
                    return Cell;
            }
            return null;
        }
    }
}
