using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using JaldeMex.SymbolSharing;
using Xunit;

// The engine is a process-wide singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.Tests
{
    public class EngineTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("symbolsharing").FullName;

        public void Dispose() => Directory.Delete(_Folder, true);

        [Fact]
        public void FindModulesRefusesAModuleDescriptionItCannotVerify()
        {
            // An encrypted module description (there is no key here to make or read one) beside its module file.
            File.WriteAllText(Path.Combine(_Folder, "Lines.SSMD.xml"),
                "<SymbolsSharingModuleDefinition_E badle=\"1\">q83vEjRWeJA=</SymbolsSharingModuleDefinition_E>");
            File.WriteAllBytes(Path.Combine(_Folder, "Lines.dll"), new byte[] { 0x4D, 0x5A });
            var errors = new List<(ErrorCodes, string)>();
            SymbolSharingManagerErrorHandler onError = (code, info) => errors.Add((code, info));
            SymbolsSharingManager.OnError += onError;
            try
            {
                SymbolsSharingManager._AllowResetOfModuleFolder = true;
                SymbolsSharingManager.ModuleFolder = _Folder;

                Assert.Null(SymbolsSharingManager.GetNewLinkFactory());
            }
            finally
            {
                SymbolsSharingManager.OnError -= onError;
            }

            Assert.False(SymbolsSharingManager.SecurityPassed);
            Assert.Empty(SymbolsSharingManager.ListOfSupportedFormat);
            Assert.Contains((ErrorCodes.Undefined, "Access to features not secured"), errors);
        }

        [Fact]
        public void MakeValueForTypeClampsOutOfRangeNumericText()
        {
            // A stored range value (an object) holding text, converted to a smaller kind, clamps like a number does.
            Assert.Equal((sbyte)-128, JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType((object)"-200", DataTypeKind.SInt8));
            Assert.Equal((sbyte)127, JaldeMex.SymbolSharing.Utility.Utilities.MakeValueForType((object)"200", DataTypeKind.SInt8));
        }

        /// <summary>
        /// Runs Body over a new writable link (of the program's own content) of no module, then disposes the link as the engine does.
        /// </summary>
        internal static void WithLink(Action<InternalSymbolsLink> Body)
        {
            var link = new InternalSymbolsLink(null, null, new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber }, true);
            try
            {
                Body(link);
            }
            finally
            {
                SymbolsSharingManager.AllowLinkDispose = true;
                link.Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
            }
        }

        [Fact]
        public void ALinkAddedOnTheMainThreadLeavesABackgroundRestoreAbleToAddItsLinks()
        {
            var list = new SymbolsLinkList();
            var format = new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber };
            var restored = new InternalSymbolsLink(null, null, format, true);
            var created = new InternalSymbolsLink(null, null, format, true);
            Exception failure = null;
            using (var opened = new ManualResetEventSlim())
            using (var added = new ManualResetEventSlim())
            {
                // The restore thread opens its add window for the whole restore, as DoRestoreSharingContent does.
                var restore = new Thread(() =>
                {
                    SymbolsSharingManager.AllowLinkAdd = true;
                    opened.Set();
                    added.Wait();
                    try { list.Add(restored); } catch (Exception e) { failure = e; }
                    SymbolsSharingManager.AllowLinkAdd = false;
                });
                restore.Start();
                opened.Wait();
                // The main thread adds a link the way the engine does, opening and closing its own window.
                SymbolsSharingManager.AllowLinkAdd = true;
                list.Add(created);
                SymbolsSharingManager.AllowLinkAdd = false;
                added.Set();
                restore.Join();
            }
            int count = list.Count;
            SymbolsSharingManager.AllowLinkDispose = true;
            list.Dispose();
            SymbolsSharingManager.AllowLinkDispose = false;

            Assert.Null(failure);
            Assert.Equal(2, count);
        }

        [Fact]
        public void ARestoreFromAStreamThatFailsAndIsRethrownResumesTheEngineEvents()
        {
            // No restore module is loaded here, so the restore fails, and the caller asked for the exception.
            Assert.ThrowsAny<Exception>(() => SymbolsSharingManager.RestoreSharingContent(new MemoryStream(), null, null, _Folder, RaiseExceptionOnFail: true));

            Assert.False((bool)typeof(SymbolsSharingManager).GetField("_InternalSuspendEvents", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void SymbolOfADataTypeMadeInAGroupLandsInThatGroup()
        {
            WithLink(link =>
            {
                var motor = new StructureDataType(link, null, "T_Motor", "MOTOR");
                var line = new SymbolsGroup(link, null, "G_Line", "Line");

                var pump = new Symbol(link, line, motor);

                Assert.Contains(pump, line.Symbols.Cast<SymbolsListItem>());
                Assert.DoesNotContain(pump, link.Symbols.Cast<SymbolsListItem>());
            });
        }

        [Fact]
        public void SymbolMovedIntoAGroupHoldingItsNameStaysInItsList()
        {
            WithLink(link =>
            {
                link.EnsureUniqueSymbolNames = true;
                var start = new Symbol(link, DataTypeKind.Bit, "Start");
                var line = new SymbolsGroup(link, null, "G_Line", "Line");
                new Symbol(link, line, DataTypeKind.Bit, "Start");

                Assert.Throws<ArgumentException>(() => start.GroupOwner = line);

                Assert.Null(start.GroupOwner);
                Assert.Same(start, link.Symbols.GetLocalSymbolByName("Start"));
                Assert.False(start.OwnerIsChanging);
            });
        }

        [Fact]
        public void ArrayWhoseElementTypeWasClearedIsClonedToAnotherLink()
        {
            WithLink(source => WithLink(destination =>
            {
                var motor = new StructureDataType(source, null, "T_Motor", "MOTOR");
                var motors = new ArrayDataType(source, null, "T_Motors", "MOTORS");
                motors.AttachedType = motor;
                motors.AttachedType = null;

                motors.SimpleCloneTo(destination);

                var copy = Assert.IsType<ArrayDataType>(destination.DataTypes.GetByID("T_Motors"));
                Assert.Equal((DataTypeKind.NotDefined, (DataTypeBase)null), (copy.DataTypeKind, copy.AttachedType));
            }));
        }

        [Fact]
        public void FieldClonedToAnotherLinkBringsItsDataTypeAlong()
        {
            WithLink(source => WithLink(destination =>
            {
                var motor = new StructureDataType(source, null, "T_Motor", "MOTOR");
                var speed = new Field(motor.Fields, "F_Speed", "Speed") { DataTypeKind = DataTypeKind.SInt16 };

                speed.SimpleCloneTo(destination);

                var copy = Assert.IsType<StructureDataType>(destination.DataTypes.GetByID("T_Motor"));
                Assert.Equal(("Speed", DataTypeKind.SInt16), (copy.Fields[0].Name, copy.Fields[0].DataTypeKind));
            }));
        }

        [Fact]
        public void RateTypeSetOnAMemberOfASymbolIsKept()
        {
            WithLink(link =>
            {
                var motor = new StructureDataType(link, null, "T_Motor", "MOTOR");
                new Field(motor.Fields, "F_Speed", "Speed") { DataTypeKind = DataTypeKind.SInt16 };
                var pump = new Symbol(link, motor, "Pump");
                pump.ValueModificationRate.RateType = ValueModificationRateType.OnEvent;

                ValueModificationRate speedRate = pump.SubSymbols[0].ValueModificationRate;
                speedRate.RateType = ValueModificationRateType.IOScan;

                Assert.Equal(ValueModificationRateType.IOScan, speedRate.RateType);
            });
        }

        [Fact]
        public void TextReadForANeutralLanguageItDoesNotHoldIsEmpty()
        {
            var comment = new MultiLanguageString("Start button", "en");

            Assert.Equal(string.Empty, comment.ToString(new CultureInfo("fr")));
            Assert.Equal(string.Empty, comment.ToString("fr"));
        }

        /// <summary>
        /// A unified symbol file with one container whose symbols are the given BOOL names.
        /// </summary>
        private static string SymbolFile(params string[] Names) =>
            "<JaldeMexUnifiedSymbol ContentVersion=\"2.1\"><SymbolContainer ID=\"Line1\" Name=\"Line1\"><DataTypes /><Symbols>" +
            string.Concat(Names.Select(n => "<Symbol ID=\"S_" + n + "\" Name=\"" + n + "\" DataTypeKind=\"Bit\" />")) +
            "</Symbols></SymbolContainer></JaldeMexUnifiedSymbol>";

        [Fact]
        public void OnDemandLinkOverAFileReportsTheChangedFile()
        {
            string path = Path.Combine(_Folder, "symbols.sus");
            File.WriteAllText(path, SymbolFile("Start", "Stop"));

            // What CreateModuleInstance hands: the module (the unified symbol format), initialised with its link format.
            var format = new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber };
            // The module parameters the engine reads from the module description (none here).
            typeof(LinkFormat).GetField("_ModuleParameters", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(format, "<Parameters />");
            var module = new JaldeMex.SymbolSharing.SUS.Module();
            module.Initialize(format);
            // The link and the module get each other and the link's lists (as LoadModuleForLink and
            // CreatesTheLink hand them), then the connection the module creates, set to the file, and the file's
            // container (as the link creator sets it).
            var link = new InternalSymbolsLink(null, null, format, false);
            try
            {
                link.AssociatedModule = module;
                module.AssociatedLink = link;
                module.ListOfDataTypes = link.DataTypes;
                module.ListOfSymbols = link.Symbols;
                IConnectionTo connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
                connection.IdentifierName = path;
                link.Connection = connection;
                SymbolsContainerIdentifier container = module.GetSymbolsContainerInformation()[0];
                link.SourceSymbolContainer = container;
                module.SourceSymbolContainer = container;
                link.UpdateMode = SymbolsLinkUpdateMode.OnDemand;
                link.GetContent();
                Assert.Equal(new[] { "Start", "Stop" }, link.Symbols.Select(s => s.Name).OrderBy(n => n));
                Assert.False(link.UpdateNow());

                // The new version is written over the old one in one write (it is longer, nothing is cut off), so the
                // module's check of the changed file never meets a half-written one.
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    file.Write(Encoding.UTF8.GetBytes(SymbolFile("Start", "Stop", "Reset")));
                }
                File.SetLastWriteTime(path, link.SourceFileDate.AddMinutes(1));
                // The link's file watcher reports the new version; on demand nothing is read until asked.
                Assert.True(SpinWait.SpinUntil(() => link.State == SymbolsLinkState.NewVersionExist, 5000));
                Assert.Equal(new[] { "Start", "Stop" }, link.Symbols.Select(s => s.Name).OrderBy(n => n));

                Assert.True(link.UpdateNow());
                Assert.Equal(new[] { "Reset", "Start", "Stop" }, link.Symbols.Select(s => s.Name).OrderBy(n => n));
            }
            finally
            {
                // Only the engine disposes links: the manager allows it for the time of the call.
                SymbolsSharingManager.AllowLinkDispose = true;
                link.Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
            }
        }
    }
}
