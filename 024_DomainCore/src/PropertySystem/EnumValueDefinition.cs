using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// One choice of an enumeration; ToString gives the form "Name:Value", for example "Red:1".
    /// </summary>
    public class EnumValueDefinition : FreezableBase
    {
        private string _name;
        private string _localizationKey;
        private object _value;

        [SerializationOrder(1)]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Stores string value.
        /// </summary>
        [SerializationOrder(3)]
        public string LocalizationKey
        {
            get { return _localizationKey; }
            set { SetProperty(ref _localizationKey, value); }
        }

        [SerializationOrder(2)]
        public object Value
        {
            get { return _value; }
            set
            {
                // Cast long to int when adding a value. Specifically the enum groups and enum database tables
                // returns a 'long' value for 'int' column in the database. Ideally, we should not modify these
                // values but since this value is constrained to be int, we should cast it here to avoid problems.
                if (value is long l)
                {
                    // The unchecked cast keeps only the low 32 bits, so a long outside the int
                    // range wraps instead of throwing.
                    value = (int) l;
                }

                SetProperty(ref _value, value);
            }
        }

        protected override void FreezeOverride()
        {
        }

        public override string ToString()
        {
            return $"{Name}:{Value}";
        }
    }
}
