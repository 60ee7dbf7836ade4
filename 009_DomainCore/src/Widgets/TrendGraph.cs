using Domain.Core.PropertySystem;

namespace Domain.Core.Widgets
{
    public class TrendGraph : ScreenElementBase
    {
        internal TrendGraph(string name) : base(name, nameof(TrendGraph))
        {
        }

        /// <summary>
        /// The channel list; its entries are numbered from 1.
        /// </summary>
        public IListProperty Channels => GetPropertyValue<IListProperty>();
    }
}
