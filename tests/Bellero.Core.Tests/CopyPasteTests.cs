/*
 * Tests the copy and paste path. BackupDataCreator.PrepareBackup writes the copied objects into a
 * temporary folder as a clipboard file, and CopyPasteWithBindingHelper reads that file back
 * against a target service to decide what to create. Sources and targets are in-memory services.
 * The copy and the paste use the same serializer from DomainServiceProvider. xUnit makes a new
 * instance for each test, so each test gets its own folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.CutCopyPaste;
using Domain.Core.Common;
using Domain.Core.Serialization;
using Domain.Core.VariableManagement;
using Xunit;

namespace Bellero.Core.Tests
{
    public class CopyPasteTests : IDisposable
    {
        /// <summary>
        /// Nothing here creates the folder. Dispose therefore checks that it exists before deleting
        /// it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "BelleroCoreTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public async Task CopiedLocalVariablesArePastedIntoAScreenThatLacksThem()
        {
            var speed = TestHost.Create<LocalVariable>(ObjectType.LocalVariable, "Speed", "DataType", "INT");
            var level = TestHost.Create<LocalVariable>(ObjectType.LocalVariable, "Level", "DataType", "REAL");
            // Buffer is the array, and it is the variable the paste must leave out.
            var buffer = TestHost.Create<LocalVariable>(ObjectType.LocalVariable, "Buffer", "IsArray", true);
            var source = InMemoryService.Create<ILocalVariableService>(speed, level, buffer);
            var serializer = DomainServiceProvider.Instance.GetService<IPropertyObjectSerializer>();

            // Copied as the clipboard service copies: the source screen's objects serialized into the cleared folder.
            await BackupDataCreator.PrepareBackup(
                new CommonBackupData<LocalVariable>(source, new List<Guid> { speed.UniqueId, level.UniqueId, buffer.UniqueId }) { ObjectType = ObjectType.LocalVariable },
                _folder,
                new BackupOptions { ClearRootFolderBeforeTakingBackup = true, PreferredFileNameForStringSerializedData = "ClipboardData.dat", PropertyObjectSerializer = serializer });

            // The target screen already has a Speed; arrays are not pasted.
            var target = InMemoryService.Create<ILocalVariableService>(TestHost.Create<LocalVariable>(ObjectType.LocalVariable, "Speed", "DataType", "BOOL"));
            // Reads the clipboard file back and compares it by name with the variables the target
            // already has.
            var toCreate = await CopyPasteWithBindingHelper.GetLocalVariableToCreate(Path.Combine(_folder, "ClipboardData.dat"), serializer, target, CancellationToken.None);

            // Only Level is left. Speed is matched by name even though its type differs (INT
            // against BOOL), and Buffer is dropped as an array.
            var pasted = Assert.Single(toCreate.LocalVariables);
            Assert.Equal(("Level", "REAL"), (pasted.Name, pasted.DataType));
            // The pasted variable gets a new UniqueId, not the copied one.
            Assert.NotEqual(level.UniqueId, pasted.UniqueId);
            // Names lists the variable with the "$Local." prefix, as bindings refer to it.
            Assert.Equal(new[] { "$Local.Level" }, toCreate.Names);
        }

        [Fact]
        public async Task CopiedFolderIsCreatedWhenAFolderOfTheSameNameLiesElsewhere()
        {
            var motors = TestHost.Create<VariableFolder>(ObjectType.VariableFolder, "Motors", "SymbolFilePath", null);
            var source = InMemoryService.Create<IVariableService>(motors);
            var serializer = DomainServiceProvider.Instance.GetService<IPropertyObjectSerializer>();
            await BackupDataCreator.PrepareBackup(
                new CommonBackupData<VariableFolder>(source, new List<Guid> { motors.UniqueId }) { ObjectType = ObjectType.VariableFolder },
                _folder,
                new BackupOptions { ClearRootFolderBeforeTakingBackup = true, PreferredFileNameForStringSerializedData = "ClipboardData.dat", PropertyObjectSerializer = serializer });

            // The target has a Motors folder, but inside Plant, not at the top.
            var plantMotors = TestHost.Create<VariableFolder>(ObjectType.VariableFolder, "Motors", "SymbolFilePath", null);
            // The target's folder has the full name Plant.Motors, so it does not match the copied
            // top-level Motors.
            plantMotors.SetFullName("Plant.Motors");
            var target = InMemoryService.Create<IVariableService>(plantMotors);
            var toCreate = await CopyPasteWithBindingHelper.GetVariableFolderToCreate(Path.Combine(_folder, "ClipboardData.dat"), serializer, target, CancellationToken.None);

            // Matching is by full name. The copy becomes a new top-level folder, with no mapping
            // to the existing folder and no rename.
            Assert.Equal("Motors", Assert.Single(toCreate.NewFoldersToCreate).FullName);
            Assert.Empty(toCreate.ExistingFolderMapping);
            Assert.Empty(toCreate.RenamedFolderNames);
        }

        /// <summary>
        /// Backup data that is not made of property objects. Its one object is a string array, so
        /// the test sees how such objects are written.
        /// </summary>
        private sealed class NamesBackupData : NonPropertyObjectBackupData
        {
            public override ObjectType ObjectType { get; set; }

            public override Dictionary<string, string> Metadata { get; set; }

            public override ICollection<Guid> Ids { get; set; }

            public override async IAsyncEnumerable<object> GetPropertyObjectsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
            {
                await Task.Yield();
                yield return new[] { "Pump1", "Pump2" };
            }
        }

        [Fact]
        public async Task CopiedPlainObjectsAreWrittenAsAJsonArray()
        {
            // No serializer is given; these objects are written as JSON.
            await BackupDataCreator.PrepareBackup(new NamesBackupData(), _folder, new BackupOptions
            {
                ClearRootFolderBeforeTakingBackup = true,
                PreferredFileNameForStringSerializedData = "ClipboardData.dat"
            });

            // Each yielded object is one element of the file's array, so the single yielded pair
            // reads back as [["Pump1","Pump2"]].
            var pasted = Newtonsoft.Json.JsonConvert.DeserializeObject<string[][]>(File.ReadAllText(Path.Combine(_folder, "ClipboardData.dat")));

            Assert.Equal(new[] { new[] { "Pump1", "Pump2" } }, pasted);
        }

        // A listed file that was deleted before the backup runs is skipped; the others are still
        // copied.
        [Fact]
        public async Task PathBackupSkipsAMissingFileAndCopiesTheRest()
        {
            var source = Path.Combine(_folder, "source");
            var target = Path.Combine(_folder, "backup");
            Directory.CreateDirectory(source);
            var present = Path.Combine(source, "Present.png");
            File.WriteAllText(present, "image");

            // Deleted.png was never written. It is listed before Present.png, so the missing file
            // comes up first and the copy must go on past it.
            await BackupDataCreator.PrepareBackup(
                new PathBackupData { Paths = new List<string> { Path.Combine(source, "Deleted.png"), present } },
                target,
                new BackupOptions { ClearRootFolderBeforeTakingBackup = true });

            Assert.Equal("image", File.ReadAllText(Path.Combine(target, "Present.png")));
        }
    }
}
