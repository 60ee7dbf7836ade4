using Domain.Core.PropertySystem;

namespace Domain.Core.Widgets
{
    public class BlockTrend : ScreenElementBase
    {
        internal BlockTrend(string name) : base(name, nameof(BlockTrend))
        {
        }

        /// <summary>
        /// The channel list; its entries are numbered from 1.
        /// </summary>
        public IListProperty Channels => GetPropertyValue<IListProperty>();
    }
}
