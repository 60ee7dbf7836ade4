/*
 * Holds the range type, step, step description and validity check of a value range whose values
 * are typed by Owner.RangeValueDataType. The setters store the new value and then call
 * RaiseOnValueChanged; RangeType restores its old value when that call returns false, while Step
 * keeps its new value whatever the call returns.
 */
using System;
using JaldeMex.SymbolSharing.Utility;
using System.Resources;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace JaldeMex.SymbolSharing
{
    public partial class SimpleRange : AllowedValues
    {
        #region PUBLIC PROPERTIES

        public RangeSetType RangeType
        {
            get
            {
                return _RangeType;
            }
            set
            {
                if (value != _RangeType)
                {
                    RangeSetType oldValue = _RangeType;
                    _RangeType = value;
                    // A false result from RaiseOnValueChanged puts the previous range type back,
                    // so the change is undone.
                    if (!this.RaiseOnValueChanged())
                        _RangeType = oldValue;
                }
            }
        }

        /// <summary>
        /// Step of define values in range
        /// </summary>
        public dynamic Step
        {
            get
            {
                return _Step;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Step", "Step cannot be null!");
                if (value != _Step)
                {
                    bool tmpIsOK;
                    // The step must suit the owner's data type, so Owner must be set before Step
                    // is assigned.
                    tmpIsOK = Utilities.ValidateDynamicDataTypeKind(value, Owner.RangeValueDataType);
                    if (!tmpIsOK)
                        throw new ArithmeticException("Step value not compatible with " + Owner.RangeValueDataType.ToString());
                    // A zero step is refused, with the comparison made in the owner's data type.
                    if (Utilities.TypedValuesAreEqual(value, 0, Owner.RangeValueDataType))
                        throw new ArgumentException("Step value can't be equal to 0");

                    _Step = value;
                    // The result of the notification is ignored here, so a refused step change is
                    // not reverted.
                    this.RaiseOnValueChanged();
                }
            }
        }

        public MultiLanguageString StepDescription
        {
            get
            {
                return _StepDescription;
            }
        }


        public override bool IsValid
        {
            get
            {
                // The lower bound must be strictly lower than the upper bound, so bounds of 5 and
                // 5 make the range invalid; the null checks run first and short-circuit the
                // comparison.
                return (_Step != null) && (_LowerValue != null) && (_UpperValue != null) &&
                    Utilities.TypedValue1IsLowerThanValue2(_LowerValue, _UpperValue, Owner.RangeValueDataType);
            }
        }
        #endregion
    }
}
