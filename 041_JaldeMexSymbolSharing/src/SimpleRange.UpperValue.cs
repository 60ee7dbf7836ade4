/*
 * Guards writes to a range's upper bound. Nulls are rejected, an unchanged value is ignored, and a
 * new value must match the owner's range data type and pass the lower-than check against any
 * existing lower bound. If no lower bound is set, one is derived one step below. The new value is
 * kept only if RaiseOnValueChanged returns true.
 */
using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Defines a value range with an optional step for applicable values.
    /// </summary>
    public partial class SimpleRange : AllowedValues
    {
        /// <summary>
        /// Upper value of the range.
        /// </summary>
        public dynamic UpperValue
        {
            get
            {
                return _UpperValue;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("UpperValue", "UpperValue cannot be null!");

                // An equal value skips validation and notification entirely.
                if (value != _UpperValue)
                {
                    // Owner must already be set, because its RangeValueDataType drives every type
                    // check here.
                    if (!Utilities.ValidateDynamicDataTypeKind(value, Owner.RangeValueDataType))
                        throw new ArithmeticException("UpperValue value not compatible with " + Owner.RangeValueDataType.ToString());

                    if (_LowerValue != null)
                    {
                        if (!Utilities.TypedValue1IsLowerThanValue2(_LowerValue, value, Owner.RangeValueDataType))
                        {
                            throw new SymbolsSharingException("SimpleRange: Lower value is greater than Upper value.");
                        }
                    }
                    else
                    {
                        // For example, an upper value of 10 with a step of 2 gives a lower value
                        // of 8, shaped to the owner's type.
                        _LowerValue = Utilities.MakeValueForType(value - _Step, Owner.RangeValueDataType);
                    }

                    // The previous value is kept so a rejected change can be restored before
                    // throwing.
                    dynamic oldv = _UpperValue;
                    _UpperValue = value;

                    if (!RaiseOnValueChanged())
                    {
                        _UpperValue = oldv;
                        throw new SymbolsSharingException("UpperValue not acceptable for this RangeDefinition");
                    }
                }
            }
        }
        /// <summary>
        /// Optional description for the UpperValue range value.
        /// </summary>
        public MultiLanguageString UpperValueDescription
        {
            get
            {
                return _UpperValueDescription;
            }
        }
    }
}
