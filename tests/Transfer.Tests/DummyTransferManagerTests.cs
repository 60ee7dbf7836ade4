/*
 * Exercises the dummy transfer manager through ITransferManager: connecting, version checks, an
 * update with its events, and disconnecting. The ConnectionInformation date formatting is also
 * checked. Each test creates its own manager, so no connection state is shared.
 */
using System;
using System.Collections.Generic;
using TransferManagerInterface;
using Xunit;

namespace Transfer.Tests
{
    public class DummyTransferManagerTests
    {
        // The dummy never opens a socket; the loopback address stands for a target on this machine.
        private const string LocalTarget = "127.0.0.1";

        private static ConnectionInformation Information(string ip) =>
            new ConnectionInformation("Target1", ip, "Project1", new DateTime(2021, 3, 4, 13, 5, 9), "1.0", "Brand", 1);

        [Fact]
        public void ConnectUpdateAndDisconnectRaiseEvents()
        {
            ITransferManager manager = new DummyTransferManager.DummyTransferManager();
            // With this IP the dummy reports TargetFound but doesn't connect, unlike LocalTarget
            // below.
            Assert.Equal(CommunicationStatus.TargetFound, manager.Connect(Information("0.0.0.0"), false));
            Assert.False(manager.IsConnected("Target1"));

            Assert.Equal(CommunicationStatus.Connected, manager.Connect(Information(LocalTarget), false));
            Assert.True(manager.IsConnected("Target1"));
            // A second connect to a connected target returns AlreadyConnected instead of
            // reconnecting.
            Assert.Equal(CommunicationStatus.AlreadyConnected, manager.Connect(Information(LocalTarget), false));
            Assert.Equal(CommunicationStatus.Connected, manager.CheckSystemVersion("Target1").Status);
            Assert.Equal(SecurityVersions.NotSupported, manager.CheckSecurityVersion("Target1"));

            var progress = new List<int>();
            var ended = 0;
            manager.DownloadProgressEvent += (s, e) => progress.Add(e.Progress);
            manager.TransferEndedEvent += (s, e) => ended++;
            var actions = new List<KeyValuePair<RuntimeData, TransferAction>> { new(RuntimeData.AlarmHistory, TransferAction.Keep) };
            Assert.True(manager.Update("Target1", "owner", "app", actions));
            // An empty owner makes Update fail. After CheckEvents only one progress report of 100
            // and one end are recorded, so the failed call added no events.
            Assert.False(manager.Update("Target1", "", "app", actions));
            manager.CheckEvents();
            Assert.Equal(new[] { 100 }, progress);
            Assert.Equal(1, ended);

            Assert.True(manager.Disconnect("Target1"));
            // A second disconnect returns false because the target is no longer connected.
            Assert.False(manager.Disconnect("Target1"));
            Assert.False(manager.IsConnected("Target1"));
        }

        [Fact]
        public void DateStringIsFixedToYearMonthDay()
        {
            // The date is written with slashes, two-digit month and day, and a 24-hour time.
            Assert.Equal("2021/03/04 13:05:09", Information(LocalTarget).GetDateStringFormat());
        }
    }
}
