using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Definition of the Allowed values for one Range Definition
    /// </summary>
    public abstract class AllowedValues : IComparable<AllowedValues>
    {
        #region Fields

        /// <summary>
        /// Owner RangeDefinition of the AllowedValues.
        /// </summary>
        protected readonly RangeDefinition _Owner;
        #endregion

        #region Events

        /// <summary>
        /// Raised only after the owner accepts a change in RaiseOnValueChanged.
        /// </summary>
        internal event InternalSubElementEventHandler OnValueChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowedValues"/> class.
        /// </summary>
        /// <param name="TheOwner"></param>
        protected AllowedValues(RangeDefinition TheOwner)
        {
            // The owner is fixed for the life of the instance; Clone takes a new owner instead of
            // reassigning.
            _Owner = TheOwner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Checks if the this AllowedValues is valid.
        /// </summary>
        public abstract bool IsValid { get; }


        /// <summary>
        /// Return the Owner RangeDefinition
        /// </summary>
        public RangeDefinition Owner
        {
            get { return _Owner; }
        }

        #endregion

        #region --Miscelleanous

        /// <summary>
        /// Tests whether this allowedValues intersects the passed in Singleton Range
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public abstract bool IsIntersectingWith(AllowedValues Item);

        /// <summary>
        /// Compare the current instance with a specified object and returns an indication of their relative value.
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public abstract int CompareTo(AllowedValues Item);

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public abstract void Dispose();

        #endregion

        #region Methods

        #region -- Internal Methods
        /// <summary>
        ///  Clone this
        /// </summary>
        /// <param name="TheOwner"></param>
        /// <returns></returns>
        internal abstract AllowedValues Clone(RangeDefinition TheOwner);


        /// <summary>
        /// Check whether the object in parameter is valid with this allowed values
        /// </summary>
        /// <param name="TheValue"></param>
        /// <returns></returns>
        internal abstract bool IsValidValue(object TheValue);

        /// <summary>
        /// Returns the first value for that range.
        /// In case of a string, Minimum is return
        /// In case of a minimum exclusive, minimum is return with maximum precision
        /// 
        /// This is used to help find the default value in case the XML doesn't provide it
        /// </summary>
        /// <returns></returns>
        internal abstract object GetFirstRangeValue();

        #endregion


        #region -- Helpers

        /// <summary>
        /// Checks if a Simple range always fit a linear range
        /// </summary>
        /// <param name="TheSimpleValue"></param>
        /// <param name="SimpleValueInclusive"></param>
        /// <param name="RangeLowerValue"></param>
        /// <param name="RangeUpperValue"></param>
        /// <param name="RangeType"></param>
        /// <returns></returns>
        protected bool IsSimpleValueInRange(
            dynamic TheSimpleValue,
            bool SimpleValueInclusive,
            dynamic RangeLowerValue,
            dynamic RangeUpperValue,
            RangeSetType RangeType)
        {
            // Values are dynamic so any types with comparison operators work; a type lacking them
            // fails at run time. Both bounds are strict here, so the ends are handled separately
            // below.
            if ((RangeLowerValue < TheSimpleValue)
                && (TheSimpleValue < RangeUpperValue)
                )
            {
                return true;
            }

            // The lower end counts only when the simple value is inclusive and the range includes
            // its minimum. With range 0 to 10 MinInclusiveMaxExclusive, an inclusive 0 fits but an
            // inclusive 10 does not.
            if (SimpleValueInclusive && (TheSimpleValue == RangeLowerValue))
            {
                if (RangeType == RangeSetType.MinInclusiveMaxExclusive || RangeType == RangeSetType.MinInclusiveMaxInclusive)
                {
                    return true;
                }
            }

            // The upper end counts only when the range includes its maximum; an exclusive simple
            // value never matches an end exactly.
            if (SimpleValueInclusive && (TheSimpleValue == RangeUpperValue))
            {
                if (RangeType == RangeSetType.MinExclusiveMaxInclusive || RangeType == RangeSetType.MinInclusiveMaxInclusive)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// The owner can reject the change; the event fires only when it accepts, and its answer is
        /// returned either way.
        /// </summary>
        protected bool RaiseOnValueChanged()
        {
            var CH = _Owner.ValidateAllowedValueChange(this);
            if (CH)
            {
                if (OnValueChanged != null)
                {
                    OnValueChanged();
                }
            }

            return CH;
        }
        #endregion

        #endregion
    }
}
