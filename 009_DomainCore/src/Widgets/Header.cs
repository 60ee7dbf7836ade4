namespace Domain.Core.Widgets
{
    /// <summary>
    /// The header band of a master screen.
    /// </summary>
    public class Header
    {
        public bool EnableHeader { get; set; }

        public int HeaderHeight { get; set; }
    }
}
