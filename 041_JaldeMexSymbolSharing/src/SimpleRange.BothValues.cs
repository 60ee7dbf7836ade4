using System;
using JaldeMex.SymbolSharing.Utility;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace JaldeMex.SymbolSharing
{
    public partial class SimpleRange : AllowedValues
    {

        /// <summary>
        /// Set the Lower Value and the Upper Value of the SimpleRange
        /// </summary>
        public void SetBothLowerAndUpperValues(dynamic WithLowerValue, dynamic WithUpperValue)
        {
            // Set the LowerValue
            if (WithLowerValue != _LowerValue)
            {
                if (WithUpperValue == _UpperValue)
                {
                    // Just set the LowerValue
                    LowerValue = WithLowerValue;
                    // The upper bound is unchanged here, so the upper step below would do nothing.
                    return;
                }

                // Check if the LowerValue is compatible with the TemplateDataType
                if (!Utilities.ValidateDynamicDataTypeKind(WithLowerValue, this.Owner.RangeValueDataType))
                {
                    // Both bounds are checked before either is stored, so a bad upper bound leaves
                    // the lower one unchanged.
                    throw new System.ArithmeticException("LowerValue value not compatible with " + this.Owner.RangeValueDataType.ToString());
                }

                // Check if the UpperValue is compatible with the TemplateDataType
                if (!Utilities.ValidateDynamicDataTypeKind(WithUpperValue, this.Owner.RangeValueDataType))
                {
                    throw new System.ArithmeticException("UpperValue value not compatible with " + this.Owner.RangeValueDataType.ToString());
                }

                // Use the new UpperValue while the LowerValue is set, then restore the old one
                object oldUpperValue = _UpperValue;
                // While the LowerValue setter runs, _UpperValue briefly holds the new upper bound,
                // so anything that setter reads sees the pair being set rather than the old upper
                // bound.
                _UpperValue = WithUpperValue;
                LowerValue = WithLowerValue;
                // Restoring the old upper bound keeps the comparison below true, so the UpperValue
                // setter always runs afterwards.
                _UpperValue = oldUpperValue;
            }

            // Set the UpperValue
            if (WithUpperValue != _UpperValue)
            {
                UpperValue = WithUpperValue;
            }
        }
    }
}
