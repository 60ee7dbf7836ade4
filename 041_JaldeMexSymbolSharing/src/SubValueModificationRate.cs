/*
 * Gives a symbol's sub-element a modification rate that reads from the top owner's rate until it
 * gets values of its own. The constructor subscribes to the owner's Synchronous changes and runs
 * the handler once so TopOwnerOnly starts in step. While TopOwnerOnly is true, or before any local
 * value has been set, both getters forward to the owner. Unlike the base setters, these raise no
 * OnElementChanged.
 */
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Internal used specialization
    /// </summary>
    internal class SubValueModificationRate : ValueModificationRate
    {
        private ValueModificationRateType _RateType;
        private uint _TimeBase;
        private Symbol _TopSymbolOwner;
        private bool TopOwnerOnly;
        /// <summary>
        /// Becomes true once a local RateType or TimeBase has been assigned, and is never reset
        /// here.
        /// </summary>
        private bool _LocalSetting;

        internal SubValueModificationRate(Symbol TopSymbolOwner)
        {
            _IsRelative = true;
            _TopSymbolOwner = TopSymbolOwner;
            _TopSymbolOwner.OnSynchronousChanged += TopSymbolOwner_OnSynchronousChanged;
            // Initialise TopOwnerOnly from the owner's current Synchronous state.
            TopSymbolOwner_OnSynchronousChanged(_TopSymbolOwner);
        }

        /// <summary>
        /// Setting Constant also sets TimeBase to 0 through the overridden setter, which makes the
        /// values local.
        /// </summary>
        public override ValueModificationRateType RateType
        {
            get
            {
                if (TopOwnerOnly || !_LocalSetting)
                {
                    return _TopSymbolOwner.ValueModificationRate.RateType;
                }
                else
                {
                    _LocalSetting = true;
                    // This returns the _RateType assigned by this class's setter.
                    return _RateType;
                }
            }
            set
            {
                // While the owner is Synchronous, an assigned RateType is dropped.
                if (!TopOwnerOnly)
                {
                    // Assigning a RateType switches the instance to local values, as setting a TimeBase does.
                    _LocalSetting = true;
                    if (_RateType != value)
                    {
                        _RateType = value;
                        if (_RateType == ValueModificationRateType.Constant)
                            TimeBase = 0;
                    }
                }
            }
        }

        public override uint TimeBase
        {
            get
            {
                if (TopOwnerOnly || !_LocalSetting)
                {
                    return _TopSymbolOwner.ValueModificationRate.TimeBase;
                }
                else
                {
                    _LocalSetting = true;
                    return _TimeBase;
                }
            }
            set
            {
                // TimeBase is stored even while TopOwnerOnly is true, but the getter keeps
                // forwarding to the owner until Synchronous turns false.
                if (_TimeBase != value)
                {
                    _LocalSetting = true;
                    _TimeBase = value;
                }
            }
        }
        /// <summary>
        /// Copies the owner's Synchronous flag; a null item leaves TopOwnerOnly unchanged.
        /// </summary>
        private void TopSymbolOwner_OnSynchronousChanged(IItemCommonProperties TheItem)
        {
            if (TheItem != null)
                this.TopOwnerOnly = (TheItem as Symbol).Synchronous;
        }
    }
}
