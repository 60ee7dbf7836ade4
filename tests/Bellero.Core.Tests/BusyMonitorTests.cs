using Xunit;

namespace Bellero.Core.Tests
{
    public class BusyMonitorTests
    {
        // A step that shows a message and, inside it, a step without one: each Dispose ends its own Start.
        [Fact]
        public void NestedStartWithoutMessageKeepsTheOuterMessageUntilTheOuterDispose()
        {
            var monitor = new BusyMonitor();
            var outer = monitor.Start("Saving");
            var inner = monitor.Start();

            inner.Dispose();
            Assert.Equal("Saving", monitor.BusyMessage);

            outer.Dispose();
            Assert.Null(monitor.BusyMessage);
            Assert.False(monitor.IsBusy);
        }
    }
}
