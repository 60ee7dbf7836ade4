/*
 * Freezable pair of a ValueInfoType and an untyped value; both properties change through
 * SetProperty.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class ValueInfo : FreezableBase
    {
        private ValueInfoType _type;

        [SerializationOrder(1)]
        public ValueInfoType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        private object _value;

        [SerializationOrder(2)]
        public object Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// There is no nested state to freeze, so a freezable object stored in Value stays
        /// unfrozen.
        /// </summary>
        protected override void FreezeOverride() { }
    }
}
