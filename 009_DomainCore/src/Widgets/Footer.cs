namespace Domain.Core.Widgets
{
    /// <summary>
    /// The footer band of a master screen.
    /// </summary>
    public class Footer
    {
        public bool EnableFooter { get; set; }

        public int FooterHeight { get; set; }
    }
}
