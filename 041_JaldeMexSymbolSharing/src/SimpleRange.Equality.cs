using System;
using System.Dynamic;
using Newtonsoft.Json;

namespace JaldeMex.SymbolSharing
{
    public partial class SimpleRange : AllowedValues
    {

        public override int GetHashCode()
        {
            // Shifting by 24 keeps only the low 8 bits of the combined value hash, so the
            // descriptions' hash supplies most of the remaining bits.
            int propHash = ((((dynamic)_Step).GetHashCode() << 16 ^ ((dynamic)_LowerValue).GetHashCode() ^ ((dynamic)_UpperValue).GetHashCode()) + (int)_RangeType) << 24;
            propHash ^= _LowerValueDescription.GetHashCode() + _UpperValueDescription.GetHashCode() +
                        _StepDescription.GetHashCode();
            return propHash;
        }

        public override bool Equals(object With)
        {
            if (With == null)
            {
                return false;
            }
            else if (!(With is SimpleRange))
            {
                return false;
            }
            else
            {
                var Right = (SimpleRange)With;
                // Casting to dynamic makes == use the operator of the runtime types, so boxed
                // values compare by value (an int 5 equals a long 5), where object == would
                // compare references.
                bool eq = _RangeType == Right._RangeType && (dynamic)_Step == (dynamic)Right._Step && (dynamic)_LowerValue == (dynamic)Right._LowerValue && (dynamic)_UpperValue == (dynamic)Right._UpperValue;
                // Descriptions are compared only once kind and values already match.
                if (eq)
                {
                    eq &= _StepDescription.Equals(Right._StepDescription) &&
                          _UpperValueDescription.Equals(Right._UpperValueDescription) &&
                          _LowerValueDescription.Equals(Right._LowerValueDescription);
                }
                return eq;
            }
        }
    }
}
