/*
 * Decides when two SimpleRange objects are equal and hashes them to match, so equal objects share
 * range type, step, both bounds and the three description values, and give the same hash code.
 */
using System;
using System.Dynamic;
using Newtonsoft.Json;

namespace JaldeMex.SymbolSharing
{
    public partial class SimpleRange : AllowedValues
    {

        public override int GetHashCode()
        {
            // The final << 24 keeps only the low 8 bits of the inner combination, placed in the
            // top byte. The low 24 bits are left to the description hashes mixed in below.
            int propHash = ((_Step.GetHashCode() << 16 ^ _LowerValue.GetHashCode() ^ _UpperValue.GetHashCode()) + (int)_RangeType) << 24;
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
                // The value fields are dynamic, so == uses the operator of the runtime types and
                // boxed values compare by value (an int 5 equals a long 5), where object == would
                // compare references.
                bool eq = _RangeType == Right._RangeType && _Step == Right._Step && _LowerValue == Right._LowerValue && _UpperValue == Right._UpperValue;
                // Descriptions are compared only after every value field matches.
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
