/*
 * Describes a freezable enum: its name, a localization key, and the collection of its values,
 * which is created with it and has no setter. Freezing the definition freezes that collection, and
 * ToString shows only the name.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class EnumDefinition : FreezableBase
    {
        private string _name;
        private string _localizationKey;

        [SerializationOrder(1)]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [SerializationOrder(2)]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetProperty(ref _localizationKey, value); }
        }

        [SerializationOrder(3)]
        public EnumValueDefinitionCollection ValueDefinitions { get; } = new EnumValueDefinitionCollection();

        protected override void FreezeOverride()
        {
            ValueDefinitions.Freeze();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
