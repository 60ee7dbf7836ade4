using Domain.Core.ScreenDesign;

namespace Domain.Core.Widgets
{
    /// <summary>
    /// Base of the typed screen elements. Each property reads and writes the property of the same
    /// name in the element's property system.
    /// </summary>
    public abstract class ScreenElementBase : GraphicObject
    {
        protected ScreenElementBase(string name, string subType) : base(name, subType)
        {
        }

        /// <summary>
        /// The variable the element shows or changes; usually a binding value.
        /// </summary>
        public object Variable
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }
    }
}
