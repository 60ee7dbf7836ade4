namespace Domain.Core.Widgets
{
    /// <summary>
    /// A screen element that shows a value and may accept input for it.
    /// </summary>
    public abstract class ValueDisplayElementBase : ResourceElementBase
    {
        protected ValueDisplayElementBase(string name, string subType) : base(name, subType)
        {
        }

        public bool IsInputModeEnabled
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }
    }
}
