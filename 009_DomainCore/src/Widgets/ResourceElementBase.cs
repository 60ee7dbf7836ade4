namespace Domain.Core.Widgets
{
    /// <summary>
    /// A screen element that draws text with a font resource.
    /// </summary>
    public abstract class ResourceElementBase : ScreenElementBase
    {
        protected ResourceElementBase(string name, string subType) : base(name, subType)
        {
        }

        public object Font
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }
    }
}
