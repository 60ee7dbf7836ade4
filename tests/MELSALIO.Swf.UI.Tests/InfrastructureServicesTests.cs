/*
 * Tests the recent-item cache and the log4net logging service against a temporary application data
 * folder made for this run. The static constructor runs before any test body, so every service the
 * tests create finds its files under AppData. The cache test checks order and that a new instance
 * sees the stored list. The two logging tests write through the service and read the log file back
 * from disk, so their checks depend on what the file holds at that moment.
 */
using System;
using System.IO;
using MELSALIO.Swf.Infrastructure.Services.Caching;
using MELSALIO.Swf.Infrastructure.Services.Logging;
using Xunit;

namespace MELSALIO.Swf.UI.Tests
{
    /// <summary>
    /// Both services keep their files under the user's application data folder, which on Linux
    /// follows XDG_CONFIG_HOME: the tests point it at a temporary folder.
    /// </summary>
    public class InfrastructureServicesTests
    {
        /// <summary>
        /// A new GUID for each run keeps runs apart, so a cache or log file left by an earlier run
        /// cannot satisfy or spoil these assertions.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "swf-ui-tests-" + Guid.NewGuid().ToString("N"));

        static InfrastructureServicesTests()
        {
            Directory.CreateDirectory(AppData);
            // This is set here rather than in a test so it is already in place when the first
            // service is constructed.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        [Fact]
        public void RecentSourcesKeepNewestFirstAcrossInstances()
        {
            var cache = new CachingService();
            Assert.True(cache.AddRecentItem("a.xml"));
            Assert.True(cache.AddRecentItem("b.xml"));
            // Adding an item already in the list still returns true and moves it to the front, so
            // the list is a then b rather than b, a, a.
            Assert.True(cache.AddRecentItem("a.xml"));
            Assert.Equal(new[] { "a.xml", "b.xml" }, cache.GetRecentItems());

            Assert.True(cache.RemoveItem("b.xml"));
            // A second CachingService reads the list after the removal, which shows the change
            // outlives the instance that made it.
            Assert.Equal(new[] { "a.xml" }, new CachingService().GetRecentItems());
        }

        [Fact]
        public void LoggingWritesThroughTheEmbeddedConfig()
        {
            new LoggingServiceLog4Net().Exception("transfer failed", "Panel", "Transfer", "Download", new InvalidOperationException("no target"), "operator");

            string text;
            // FileShare.ReadWrite lets the open succeed even if the logging appender still has the
            // file open for writing.
            using (var stream = new FileStream(Path.Combine(AppData, "T2T", "Logs", "T2T.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains("Severity: Error", text);
            Assert.Contains("Message: transfer failed", text);
            Assert.Contains("Exception Message: no target", text);
            Assert.Contains("User: operator", text);
        }

        [Fact]
        public void WarningPassesAWarnThreshold()
        {
            var logging = new LoggingServiceLog4Net();
            var repository = log4net.LogManager.GetRepository(typeof(LoggingServiceLog4Net).Assembly);
            // With the threshold at Warn, anything below Warn is dropped, so the message reaches
            // the file only if Warning logs at Warn or above.
            repository.Threshold = log4net.Core.Level.Warn;
            try
            {
                logging.Warning("cable loose", "Panel", "Transfer", "Download");
            }
            finally
            {
                // The threshold belongs to the assembly's shared repository, so it is restored in
                // finally to keep it from filtering later tests whatever the outcome.
                repository.Threshold = log4net.Core.Level.All;
            }

            using (var stream = new FileStream(Path.Combine(AppData, "T2T", "Logs", "T2T.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                Assert.Contains("Message: cable loose", reader.ReadToEnd());
            }
        }
    }
}
