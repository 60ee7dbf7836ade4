using System.Linq;
using Bellero.Core.DataVirtualization;
using Xunit;

namespace Bellero.Core.Tests
{
    /// <summary>
    /// The paged sources (ItemsSourceProvider, HierarchicalItemsSourceProvider) create a dispatcher-bound invoker
    /// when constructed, which needs the Windows desktop runtime; what runs here is the order they give a column's
    /// value list.
    /// </summary>
    public class PagingTests
    {
        [Fact]
        public void ValueListsOfNameColumnsAreInNaturalOrderSegmentBySegment()
        {
            var names = new[] { "Tank10", "tank2", null, "Tank1.10", "Tank1.2", "Tank1" };

            var ordered = names.OrderBy(n => n, new AlphaNumericComparer('.')).ToList();

            Assert.Equal(new[] { null, "Tank1", "Tank1.2", "Tank1.10", "tank2", "Tank10" }, ordered);
        }
    }
}
