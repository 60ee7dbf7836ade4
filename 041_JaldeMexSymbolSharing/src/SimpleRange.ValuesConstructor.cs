/*
 * Builds a range of allowed values for a symbol from a lower bound, an upper bound and a step,
 * with a description for each. The constructor checks the bound order, brings the step and both
 * bounds to the owner's RangeValueDataType, and fills in empty descriptions for any left null. It
 * subscribes to changes in all three descriptions, then adds itself to its owner.
 */
using System;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Define a Simple Range of values
    /// Ex E = m.c^2 is a Single Value Range, the other values haveno meaning
    /// </summary>
    public partial class SimpleRange : AllowedValues
    {
        #region constructor
        /// <summary>
        /// Default SimpleRange constructor.  Note that it requires the Range Value DataType.
        /// </summary>
        public SimpleRange(RangeDefinition TheOwner, RangeSetType TheRangeType,
                           object TheStep, MultiLanguageString TheStepDescription,
                           object TheLowerValue, MultiLanguageString TheLowerValueDescription,
                           object TheUpperValue, MultiLanguageString TheUpperValueDescription) : base(TheOwner)
        {

            this._RangeType = TheRangeType;

            // The order check runs with the owner's data type before either bound is converted,
            // and it throws before any field other than the range type is set.
            if (!Utilities.TypedValue1IsLowerThanValue2(TheLowerValue, TheUpperValue, TheOwner.RangeValueDataType))
            {
				throw new SymbolsSharingException("SimpleRange: Lower value is greater than Upper value.");
			}
            // When no step is given it defaults to 1 in the owner's type. A given step is turned
            // into a string and parsed back, so a step of 5 for a type such as double is stored as
            // 5.0.
            if(TheStep == null)
            {
                this._Step = Utilities.MakeValueForType("1", TheOwner.RangeValueDataType);
            }
            else
            {
                this._Step = Utilities.MakeValueForType(TheStep.ToString(), TheOwner.RangeValueDataType);
            }

            // A null description becomes a new MultiLanguageString, so the handler can always be
            // attached below.
            if(TheStepDescription == null)
            {
                this._StepDescription = new MultiLanguageString(1);
            }
            else
            {
                this._StepDescription = TheStepDescription;
            }
            // Edits to this description from outside now reach OnDescriptionModified on this
            // range. The same is done for the lower and upper descriptions.
            this._StepDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);

            // A bound that already matches the type is kept as it is. Any other bound is parsed
            // from its string form and must match the type after that.
            if (!Utilities.ValidateDynamicDataTypeKind(TheLowerValue, TheOwner.RangeValueDataType))
            {
                object ConvertedValue = Utilities.MakeValueForType(TheLowerValue.ToString(), TheOwner.RangeValueDataType);

                if (!Utilities.ValidateDynamicDataTypeKind(ConvertedValue, TheOwner.RangeValueDataType))
				{
                    throw new ArithmeticException("LowerValue not compatible with " + TheOwner.RangeValueDataType.ToString());
				}

                TheLowerValue = ConvertedValue;
            }
            this._LowerValue = TheLowerValue;

            if (TheLowerValueDescription == null)
            {
                this._LowerValueDescription = new MultiLanguageString(1);
            }
            else
            {
                this._LowerValueDescription = TheLowerValueDescription;
            }
            this._LowerValueDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);

            if (!Utilities.ValidateDynamicDataTypeKind(TheUpperValue, TheOwner.RangeValueDataType))
            {
                object ConvertedValue = Utilities.MakeValueForType(TheUpperValue.ToString(), TheOwner.RangeValueDataType);

                if (!Utilities.ValidateDynamicDataTypeKind(ConvertedValue, TheOwner.RangeValueDataType))
				{
                    throw new ArithmeticException("TheUpperValue not compatible with " + TheOwner.RangeValueDataType.ToString());
				}

                TheUpperValue = ConvertedValue;
            }
            this._UpperValue = TheUpperValue;

            if (TheUpperValueDescription == null)
            {
                this._UpperValueDescription = new MultiLanguageString(1);
            }
            else
            {
                this._UpperValueDescription = TheUpperValueDescription;
            }
            this._UpperValueDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);

            // Registration comes last, so a range that throws during construction is never added
            // to its owner.
            _Owner.Add(this);

        }
        #endregion
    }
}
