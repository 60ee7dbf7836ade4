/*
 * Drives TransferManager against a target registered in the static TargetList under the loopback
 * address. The tests connect a project to that target, check TML and runtime versions, update a
 * project folder and disconnect. The constructor calls Initialize with the bt, generation and temp
 * folders, and Dispose releases the manager and removes the target. Events raised by an update or
 * a disconnect reach the handlers only when CheckEvents is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TransferManagerInterface;
using Xunit;

namespace Transfer.Tests
{
    // Update packs with Packager, whose shared MD5 must not hash on two threads at once.
    [Collection("Packager")]
    public class TransferManagerTests : IDisposable
    {
        // The target answers on this machine: the stand-in core finds it in TargetList under this address.
        private const string LocalTarget = "127.0.0.1";

        private readonly string _root = Directory.CreateTempSubdirectory("transfer").FullName;
        private readonly TransferManager _manager = new TransferManager();

        public TransferManagerTests()
        {
            // CompareTMLVersions reads its reference version from a tmlver file, inside an
            // OS-named folder under the first of these paths.
            _manager.Initialize(new List<string> { Path.Combine(_root, "bt"), Path.Combine(_root, "generation"), Path.Combine(_root, "temp") });
        }

        public void Dispose()
        {
            // TargetList is static, so the target must be removed here or it would carry over into
            // the next test.
            _manager.Release();
            TargetList.Remove(LocalTarget);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The default versions pass PrepareUpdate's check, as the theory's second row shows for
        /// this runtime. When AddTarget is called again for the same address, the later target is
        /// the one Connect finds: the GP4000 added after ST5000 is the one that refuses the ST6000
        /// project.
        /// </summary>
        private static TargetInfo AddTarget(TargetList.TargetID model, string runtimeVersion = "3.1.100.228", string tmlVersion = "00.00.0000.0030")
        {
            var target = new TargetInfo { Ip = LocalTarget, ModelId = (uint)model, OS = TargetOS.telrenia_zenzai, TmlVersion = tmlVersion, RuntimeVersion = runtimeVersion };
            TargetList.Add(target);
            return target;
        }

        /// <summary>
        /// Every install uses the name Target1 and passes the project's model as the numeric value
        /// of its TargetID.
        /// </summary>
        private CommunicationStatus Install(TargetList.TargetID projectModel) =>
            _manager.Connect(new ConnectionInformation("Target1", LocalTarget, "Project1", DateTime.Now, "1.0", "Brand", (uint)projectModel), true);

        [Fact]
        public void CompareTMLVersionsReadsBuildToolsFile()
        {
            Directory.CreateDirectory(Path.Combine(_root, "bt", "telrenia_zenzai"));
            File.WriteAllText(Path.Combine(_root, "bt", "telrenia_zenzai", "tmlver"), "00.00.0000.0030\n");

            // Each call compares the tmlver value 0030 with the argument. The result is 1 when
            // tmlver is newer (0030 > 0026), 0 when they are equal and -1 when it is older. "-1"
            // counts as older, and an OS with no tmlver file, kanpai here, also gives 1.
            Assert.Equal(1, _manager.CompareTMLVersions(TargetOS.telrenia_zenzai, "00.00.0000.0026"));
            Assert.Equal(0, _manager.CompareTMLVersions(TargetOS.telrenia_zenzai, "00.00.0000.0030"));
            Assert.Equal(-1, _manager.CompareTMLVersions(TargetOS.telrenia_zenzai, "00.00.0000.0100"));
            Assert.Equal(1, _manager.CompareTMLVersions(TargetOS.telrenia_zenzai, "-1"));
            Assert.Equal(1, _manager.CompareTMLVersions(TargetOS.telrenia_kanpai, "00.00.0000.0030"));

            // The connected target's 0026 is below the tmlver 0030, and CheckSystemVersion reports
            // this as LowerVersion.
            AddTarget(TargetList.TargetID.GP4000, tmlVersion: "00.00.0000.0026");
            Assert.Equal(CommunicationStatus.Connected, Install(TargetList.TargetID.GP4000));
            Assert.Equal(CommunicationStatus.LowerVersion, _manager.CheckSystemVersion("Target1").Status);
        }

        [Fact]
        public void InstallNeedsTargetModelOfProjectFamily()
        {
            // A GP4000 variant takes a GP4000 project but not a GP3000 one.
            AddTarget((TargetList.TargetID)0x0401);
            Assert.Equal(CommunicationStatus.DifferentTargetModel, Install(TargetList.TargetID.GP3000));
            // A refused install leaves nothing connected, so the next Install starts from a clean
            // state.
            Assert.False(_manager.IsConnected("Target1"));
            Assert.Equal(CommunicationStatus.Connected, Install(TargetList.TargetID.GP4000));
            Assert.True(_manager.Disconnect("Target1"));

            // The flagged ST families take one another's projects; a GP4000 target takes none of them.
            AddTarget(TargetList.TargetID.ST5000);
            Assert.Equal(CommunicationStatus.Connected, Install(TargetList.TargetID.ST6000));
            Assert.True(_manager.Disconnect("Target1"));
            AddTarget(TargetList.TargetID.GP4000);
            Assert.Equal(CommunicationStatus.DifferentTargetModel, Install(TargetList.TargetID.ST6000));
        }

        [Theory]
        [InlineData("3.1.100.227", "00.00.0000.0030", CommunicationStatus.VersionIncompatible)]
        [InlineData("3.1.100.228", "00.00.0000.0001", CommunicationStatus.Successful)]
        [InlineData("00.00.0000.0001", "00.00.0000.0025", CommunicationStatus.VersionIncompatible)]
        [InlineData("00.00.0000.0001", "00.00.0000.0026", CommunicationStatus.Successful)]
        public void PrepareUpdateChecksRuntimeCompatibility(string runtimeVersion, string tmlVersion, CommunicationStatus expected)
        {
            AddTarget(TargetList.TargetID.GP3000, runtimeVersion, tmlVersion);
            Assert.Equal(CommunicationStatus.Connected, Install(TargetList.TargetID.GP3000));
            // PrepareUpdate returns a list of results, and only the first status is checked.
            Assert.Equal(expected, _manager.PrepareUpdate("Target1", false)[0].Status);
        }

        [Fact]
        public void ConnectUpdateAndDisconnectRaiseEvents()
        {
            TargetInfo target = AddTarget(TargetList.TargetID.GP4000);
            // After connecting, ExportRuntimeData gives two entries, matching these two runtime
            // files.
            target.RuntimeFiles.AddRange(new[] { "Security.db", "Alarm.db" });
            string application = Path.Combine(_root, "project", "application");
            Directory.CreateDirectory(application);
            File.WriteAllText(Path.Combine(application, "main.luac"), "print(1)");
            var events = new List<string>();
            _manager.TransferStartedEvent += (s, e) => events.Add("started " + e.TargetName);
            _manager.DownloadProgressEvent += (s, e) => events.Add("progress " + e.Progress);
            _manager.TransferEndedEvent += (s, e) => events.Add("ended " + e.TargetName);
            _manager.ClientDisconnectedEvent += (s, e) => events.Add("disconnected " + e.TargetName);

            Assert.Equal(CommunicationStatus.Connected, Install(TargetList.TargetID.GP4000));
            Assert.Equal(CommunicationStatus.AlreadyConnected, Install(TargetList.TargetID.GP4000));
            Assert.Equal(2, _manager.ExportRuntimeData("Target1").Count);

            var actions = new List<KeyValuePair<RuntimeData, TransferAction>> { new(RuntimeData.AlarmHistory, TransferAction.Overwrite) };
            Assert.True(_manager.Update("Target1", "owner", application, actions));
            // No event has reached the handlers yet. CheckEvents delivers them in the order they
            // were raised.
            Assert.Empty(events);
            _manager.CheckEvents();
            // Two files go: main.luac and the xfile written beside it.
            Assert.Equal(new[] { "started Target1", "progress 50", "progress 100", "ended Target1" }, events);
            // After an Overwrite of AlarmHistory, one runtime entry is left, and its Informations
            // hold these two strings.
            Assert.Equal(new[] { "CommunicationSetting", "KeepOrOverwrite" }, Assert.Single(_manager.ExportRuntimeData("Target1")).Informations);

            Assert.True(_manager.Disconnect("Target1"));
            // A second Disconnect, on a name that is no longer connected, returns false.
            Assert.False(_manager.Disconnect("Target1"));
            // The disconnect event also waits for CheckEvents and arrives after every update
            // event.
            _manager.CheckEvents();
            Assert.Equal("disconnected Target1", events[^1]);
            Assert.False(_manager.IsConnected("Target1"));
        }
    }
}
