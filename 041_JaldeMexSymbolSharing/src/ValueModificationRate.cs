using System;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Changing rate value for a symbol
    /// </summary>
    public class ValueModificationRate
    {
        #region Public or Protected members
        
        protected internal bool _IsRelative;

        private ValueModificationRateType _RateType;
        private uint _TimeBase;

        /// <summary>
        /// Rate Type
        /// </summary>
        public virtual ValueModificationRateType RateType
        {
            get { return _RateType; }
            set
            {
                // Switching to Constant also forces TimeBase to 0, which can raise
                // OnElementChanged twice for one assignment.
                if (_RateType != value)
                {
                    _RateType = value;
                    if (_RateType == ValueModificationRateType.Constant)
                        TimeBase = 0;

                    if (OnElementChanged != null) 
                        OnElementChanged();
                }
            }
        }
        
        /// <summary>
        /// Time Base value
        /// </summary>
        public virtual uint TimeBase
        {
            get { return _TimeBase; }
            set
            {
                if (_TimeBase != value)
                {
                    _TimeBase = value;
                    if (OnElementChanged != null) 
                        OnElementChanged();
                }
            }
        }

        /// <summary>
        /// Implemented to simplify comparison operations
        /// </summary>
        public override int GetHashCode()
        {
            int HashCode;

            // RateType fills the upper 16 bits and TimeBase is added on top; for example, type 2
            // with TimeBase 100 gives 0x20000 + 100 = 131172. A TimeBase of 65536 or more overlaps
            // the type bits.
            HashCode = ((int) (_RateType) << 0x10) + (int) (_TimeBase);
            return HashCode;
        }

        /// <summary>
        /// Copy all content from the specified ValueModificationRate
        /// </summary>
        /// <param name="SourceValueModificationRate">Source ValueModificationRate</param>
        public void CloneFrom(ValueModificationRate SourceValueModificationRate)
        {
            // This reads the fields directly, while MakesEqualTo goes through the virtual getters;
            // for a subclass that overrides them, the two methods can copy different values.
            RateType = SourceValueModificationRate._RateType;
            TimeBase = SourceValueModificationRate._TimeBase;
        }


        /// <summary>
        /// Adjust the content of this ValueModificationRate to be equal to the content of the specified ValueModificationRate
        /// </summary>
        /// <param name="SourceValueModificationRate"></param>
        public void MakesEqualTo(ValueModificationRate SourceValueModificationRate)
        {
            RateType = SourceValueModificationRate.RateType;
            TimeBase = SourceValueModificationRate.TimeBase;
        }
        #endregion

        #region Internal members

        internal event InternalSubElementEventHandler OnElementChanged;

        /// <summary>
        /// Internal constructor (only for derivate classes internal use)
        /// </summary>
        internal ValueModificationRate()
        {
        }
        
        /// <summary>
        /// Internal constructor force IsRelative
        /// </summary>
        /// <param name="WithRelative">set if Relative</param>
        internal ValueModificationRate(bool WithRelative)
        {
            _IsRelative = WithRelative;
        }

        #endregion
        
        /// <summary>
        /// Returns a non-relative rate with default RateType and a TimeBase of 0.
        /// </summary>
        public static ValueModificationRate GetNonAssociatedValueModificationRate()
        {
            ValueModificationRate SymbolAssociationRate = new ValueModificationRate();
            
            return SymbolAssociationRate;
        }
        
        /// <summary>
        /// Access to IsRelative setting
        /// </summary>
        /// <returns>Returns true is this value modification rate is Relative to its parent</returns>
        public bool IsRelative
        {
        
            get
            {
                return _IsRelative;
            }
        }
        
    } // -- class ValueModificationRate --
}
