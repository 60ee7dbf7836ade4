/*
 * Holds one freezable condition: a property full name, an operator and a value, each changed
 * through SetProperty. SerializationOrder places the operator before the value even though it is
 * declared after it, and freezing also freezes the value when one is set.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class Condition : FreezableBase
    {
        private string _propertyFullName;
        private ValueInfo _valueInfo;
        private Operator _operator;

        [SerializationOrder(1)]
        public string PropertyFullName
        {
            get { return _propertyFullName; }
            set { SetProperty(ref _propertyFullName, value); }
        }

        [SerializationOrder(3)]
        public ValueInfo Value
        {
            get { return _valueInfo; }
            set { SetProperty(ref _valueInfo, value); }
        }

        [SerializationOrder(2)]
        public Operator Operator
        {
            get { return _operator; }
            set { SetProperty(ref _operator, value); }
        }

        protected override void FreezeOverride()
        {
            // The value may be unset, so it is only frozen when present.
            Value?.Freeze();
        }
    }
}
