/*
 * Sets the lower bound of a range and guards it. A new value must be non-null, match the owner's
 * range data type and stay below any existing upper bound. If there is no upper bound, one is
 * derived from the lower value plus the step. The value is then stored, and it is reverted if the
 * change notification rejects it.
 */
using JaldeMex.SymbolSharing.Utility;
using System;
using System.ComponentModel;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A Range of values specified by its lower value and its upper value
    /// </summary>
    public partial class SimpleRange : AllowedValues
    {

        /// <summary>
        /// The Lower Value of this range
        /// </summary>
        public dynamic LowerValue
        {
            get { return this._LowerValue; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("LowerValue", "LowerValue cannot be null!");
                }
                else if (this._LowerValue != value)
                {
                    // The owner's RangeValueDataType decides which dynamic values are accepted.
                    if (!Utility.Utilities.ValidateDynamicDataTypeKind(value, this.Owner.RangeValueDataType))
                        throw new ArithmeticException("LowerValue value not compatible with " + Owner.RangeValueDataType.ToString());

                    if (this._UpperValue != null)
                    {
                        if (!Utilities.TypedValue1IsLowerThanValue2(value, _UpperValue, this.Owner.RangeValueDataType))
                            throw new SymbolsSharingException("SimpleRange: Lower value is greater than Upper value.");

                    }
                    else
                    {
                        // With no upper bound yet, one is created from lower plus step. For
                        // example, a lower value of 5 with a step of 1 gives an upper value of 6,
                        // converted to the owner's type.
                        this._UpperValue = Utilities.MakeValueForType(value + _Step, this.Owner.RangeValueDataType);
                    }


                    // The previous value is kept so that a rejected change can restore it.
                    var oldVal = this._LowerValue;
                    this._LowerValue = value;
                    if (!this.RaiseOnValueChanged())
                    {
                        this._LowerValue = oldVal;
                        throw new SymbolsSharingException("LowerValue not acceptable for this RangeDefinition");
                    }

                }
            }
        }
        /// <summary>
        /// The Lower Value Description of this range
        /// </summary>
        public MultiLanguageString LowerValueDescription
        {
            // Read-only here; no setter is shown.
            get { return this._LowerValueDescription; }
        }
    }
}
