namespace Domain.Core.Widgets
{
    /// <summary>
    /// An element that draws a picture inside its bounds.
    /// </summary>
    public abstract class PictureBase : DropShadowBase
    {
        protected PictureBase(string name, string subType) : base(name, subType)
        {
        }

        /// <summary>
        /// How the picture is placed: a group holding Horizontal and Vertical.
        /// </summary>
        public object ObjectAlignment
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }
    }
}
