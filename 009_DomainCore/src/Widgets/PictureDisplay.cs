namespace Domain.Core.Widgets
{
    /// <summary>
    /// Shows the pictures of a folder on the PC.
    /// </summary>
    public class PictureDisplay : ScreenElementBase
    {
        internal PictureDisplay(string name) : base(name, nameof(PictureDisplay))
        {
        }

        public object DataFolderInPC
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }
    }
}
