/*
 * Overlap testing, ordering and teardown for SimpleRange. IsIntersectingWith checks a single value
 * with IsSimpleValueInRange, or checks another range from the signs of two boundary differences
 * plus the range types where the ends touch; any other AllowedValues subclass throws. CompareTo
 * orders by this range's upper bound. Dispose detaches the description handlers and clears the
 * bounds.
 */
using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing
{
    public partial class SimpleRange :
        AllowedValues
    {

        public override bool IsIntersectingWith(AllowedValues Item)
        {
            if (Item is SimpleValue)
            {
                if (IsSimpleValueInRange((Item as SimpleValue).Value, true, _LowerValue, _UpperValue, _RangeType))
                {
                    return true;
                }
            }
            else if (Item is SimpleRange)
            {
                SimpleRange TmpItem = Item as SimpleRange;

                // Worked example: this [5,10] and other [8,12] give DeltaLeft -7 and DeltaRight 2,
                // so the product is -14 and the ranges overlap; [1,3] against [5,7] gives -6 and
                // -2, a positive product, so the result is false.
                var DeltaLeft = _LowerValue - TmpItem.UpperValue;
                var DeltaRight = _UpperValue - TmpItem.LowerValue;

                if (DeltaLeft * DeltaRight <= 0)
                {
                    // A zero DeltaLeft means this lower bound equals the other's upper bound; that
                    // shared point counts only if this range includes its minimum and the other
                    // includes its maximum.
                    if (DeltaLeft == 0 && ((_RangeType == RangeSetType.MinInclusiveMaxExclusive || _RangeType == RangeSetType.MinInclusiveMaxInclusive)
                        && (TmpItem.RangeType == RangeSetType.MinExclusiveMaxInclusive || TmpItem.RangeType == RangeSetType.MinInclusiveMaxInclusive)))
                    {
                        return true;
                    }

                    if (DeltaRight == 0 && ((_RangeType == RangeSetType.MinExclusiveMaxInclusive || _RangeType == RangeSetType.MinInclusiveMaxInclusive)
                        && (TmpItem.RangeType == RangeSetType.MinInclusiveMaxExclusive || TmpItem.RangeType == RangeSetType.MinInclusiveMaxInclusive)))
                    {
                        return true;
                    }

                    // A zero product whose touching ends are not both inclusive falls through to
                    // false.
                    if (DeltaLeft * DeltaRight < 0)
                    {
                        return true;
                    }
                }
            }

            else
            {
                throw new ArgumentException("Not supported AllowedValues derived class!", "Item");
            }

            return false;
        }

        public override int CompareTo(AllowedValues OtherAllowedValue)
        {
            if (OtherAllowedValue == null)
            {
                throw new ArgumentNullException("OtherAllowedValue");
            }

            if (OtherAllowedValue is SimpleValue)
            {
                // Negative when this range ends before the other value or range begins.
                return UpperValue.CompareTo((OtherAllowedValue as SimpleValue).Value);
            }
            else if (OtherAllowedValue is SimpleRange)
            {
                return UpperValue.CompareTo((OtherAllowedValue as SimpleRange).LowerValue);
            }

            throw new ArgumentException("Not supported AllowedValues derived class!", "OtherAllowedValue");
        }

        public override void Dispose()
        {
            // Unsubscribing first stops later description changes from reaching this object after
            // its bounds are nulled.
            _StepDescription.OnModified -= OnDescriptionModified;
            _LowerValueDescription.OnModified -= OnDescriptionModified;
            _UpperValueDescription.OnModified -= OnDescriptionModified;

            _Step = null;
            _LowerValue = null;
            _UpperValue = null;
        }
    }
}
