using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.ImportReaderWriter;
using Domain.Core.ImportExport;
using Xunit;

namespace Bellero.Core.Tests
{
    public class ImportReaderWriterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "BelleroCoreTests_" + Guid.NewGuid().ToString("N"));

        public ImportReaderWriterTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task CsvWriterOutputIsReadBackByTheFactoryReader()
        {
            var path = Path.Combine(_folder, "Variables.csv");
            using (var writer = new CsvWriter { FilePath = path, Separator = ";", IncludeSeparatorKeyword = true })
            {
                await writer.WriteAsync(new[] { "Name", "DataType" });
                await writer.WriteAsync(new[] { "Speed", "INT" });
            }

            var rows = new List<string[]>();
            await foreach (var row in new CsvReaderFactory().CreateReader(path, new CsvReaderParams()))
            {
                rows.Add(row);
            }

            // The "sep=;" line gives the reader its separator and is read as a row of its own, which
            // the importers pass over as neither header nor data.
            Assert.Equal("sep=", rows[0][0]);
            Assert.Equal(new[] { new[] { "Name", "DataType" }, new[] { "Speed", "INT" } }, rows.GetRange(1, rows.Count - 1));
        }

        private sealed class NamesBackupData : NonPropertyObjectBackupData
        {
            public override Domain.Core.Common.ObjectType ObjectType { get; set; }

            public override Dictionary<string, string> Metadata { get; set; }

            public override ICollection<Guid> Ids { get; set; }

            public override async IAsyncEnumerable<object> GetPropertyObjectsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
            {
                await Task.Yield();
                yield return new[] { "Pump1", "Pump2" };
            }
        }

        [Fact]
        public async Task CopiedObjectsAreWrittenAsJsonThatReadsBack()
        {
            var root = Path.Combine(_folder, "Clipboard");
            await BackupDataCreator.PrepareBackup(new NamesBackupData(), root, new BackupOptions
            {
                ClearRootFolderBeforeTakingBackup = true,
                PreferredFileNameForStringSerializedData = "ClipboardData.dat"
            });

            var pasted = Newtonsoft.Json.JsonConvert.DeserializeObject<string[][]>(File.ReadAllText(Path.Combine(root, "ClipboardData.dat")));

            Assert.Equal(new[] { new[] { "Pump1", "Pump2" } }, pasted);
        }

        [Fact]
        public void FactoryRefusesAPathThatDoesNotExist()
        {
            Assert.Throws<ArgumentException>(() => new CsvReaderFactory().CreateReader(Path.Combine(_folder, "missing"), new CsvReaderParams()));
        }

        [Fact]
        public async Task SqliteWriterFillsADatabaseThatIsThenCopiedEncrypted()
        {
            var dbPath = Path.Combine(_folder, "Users.db");
            using (var writer = new SqliteDbWriterFactory().GetWriter(dbPath, Bellero.Shared.SecureStringHelper.ConvertToSecureString("pw")))
            {
                await writer.CreateTableAsync("Users", new Dictionary<string, string> { ["Name"] = "TEXT", ["Level"] = "INTEGER" });
                await writer.WriteRangeAsync("Users", new List<IList<string>> { new[] { "Ann", "1" }, new[] { "Bob", "2" } });
            }

            var copyPath = Path.Combine(_folder, "UsersCopy.db");
            new DbCryptoService().EncryptDb(dbPath, copyPath);

            using var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + copyPath);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "select Name from Users order by Level";
            using var reader = command.ExecuteReader();
            var names = new List<string>();
            while (reader.Read())
            {
                names.Add(reader.GetString(0));
            }

            Assert.Equal(new[] { "Ann", "Bob" }, names);
        }
    }
}
