namespace Domain.Core.Widgets
{
    /// <summary>
    /// One entry of a trend graph's Channels list.
    /// </summary>
    public class TrendChannel
    {
        public object Variable { get; set; }
    }
}
