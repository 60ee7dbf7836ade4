using System;

namespace JaldeMex.SymbolSharing.CsvSoMachineBasic
{
    /// <summary>
    /// Reuses the shared CSV format unchanged except for the address validity rule.
    /// </summary>
    public class Module : CsvBasicFormat.Module
    {
        #region Constructor
        public Module() : base() { }
        #endregion

        #region Overrides
        /// <summary>
        /// An address has to be Non-Empty
        /// </summary>
        /// <returns>True if Non-Empty</returns>
        protected override bool IsSymbolValidFromAddress(String Address)
        {
            // Only the exact empty string is rejected; a null or whitespace-only address compares
            // unequal and counts as valid.
            return (Address != string.Empty);
        }
        #endregion
    }
}
