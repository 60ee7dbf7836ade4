/*
 * Freezable, named type description made of a localization key and a collection of property
 * definitions. Setting Name or LocalizationKey goes through SetProperty, and ToString returns
 * Name.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.PropertySystem
{
    public class TypeDefinition : FreezableBase
    {
        private string _name;
        private string _localizationKey;

        [SerializationOrder(1)]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [SerializationOrder(2)]
        public string LocalizationKey
        {
            get => _localizationKey;
            set => SetProperty(ref _localizationKey, value);
        }

        [SerializationOrder(3)] 
        public PropertyDefinitionCollection Properties { get; } = new PropertyDefinitionCollection();

        /// <summary>
        /// Freezing the definition also freezes its Properties collection, so the collection cannot
        /// be changed through the frozen object.
        /// </summary>
        protected override void FreezeOverride()
        {
            Properties.Freeze();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
