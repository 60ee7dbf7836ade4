/*
 * Holds one freezable action as an action type and a string value, both changed through
 * SetProperty and serialized in that order. It has no freezable children, so FreezeOverride has
 * nothing to do.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class ConditionAction : FreezableBase
    {
        private ConditionActionType _actionType;
        private string _value;

        [SerializationOrder(1)]
        public ConditionActionType ActionType
        {
            get { return _actionType; }
            set { SetProperty(ref _actionType, value); }
        }

        [SerializationOrder(2)]
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        protected override void FreezeOverride()
        {
        }
    }
}
