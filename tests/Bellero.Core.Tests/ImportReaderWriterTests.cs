/*
 * Exercises the CSV reader, the SQLite writer and the encrypted database copy against files in a
 * folder of their own. Each test instance makes a fresh temporary folder in its constructor and
 * deletes it with everything in it in Dispose. xUnit makes one instance per test, so tests share
 * no files. The CSV test writes files with CsvWriter and reads them back through the factory's
 * reader. The database tests build a source with CreateDatabase or the writer factory, call
 * EncryptDb into a second path, then read that copy with a plain connection, through QueryScalar
 * or a data reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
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

        // A plain SQLite database in the test folder, made by the given statements.
        private string CreateDatabase(string fileName, string statements)
        {
            var dbPath = Path.Combine(_folder, fileName);
            // Opening the connection creates the file when it is missing; the using declarations
            // close connection and command when the method returns, so the file is free before
            // EncryptDb reads it.
            using var source = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + dbPath);
            source.Open();
            using var create = source.CreateCommand();
            create.CommandText = statements;
            // Every semicolon-separated statement of the text runs in this one call, for example a
            // create table followed by its inserts.
            create.ExecuteNonQuery();
            return dbPath;
        }

        private static object QueryScalar(string dbPath, string query)
        {
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + dbPath);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = query;
            // Gives the first column of the first row as SQLite stores it: TEXT as string, INTEGER
            // as long, which is why callers compare with "" and 7L.
            return command.ExecuteScalar();
        }

        [Fact]
        public async Task ExportedFilesOfAFolderAreReadBackFileByFile()
        {
            // Written as Domain.Core's CSV exporter writes: the separator keyword, the file version row, then the
            // header and rows with each value quoted.
            foreach (var (file, name) in new[] { ("1.csv", "Speed"), ("2.csv", "Level") })
            {
                // The using declaration disposes each writer at the end of its iteration, so both
                // files are complete before the reader opens the folder.
                using var writer = new CsvWriter { FilePath = Path.Combine(_folder, file), Separator = ";", IncludeSeparatorKeyword = true };
                await writer.WriteAsync(new[] { "FileVersion", "2.0" });
                await writer.WriteAsync(new[] { "\"RowType\"", "\"Name\"" });
                // The ';' inside the quotes stays in the value: the row reads back as the two
                // fields Variable and Speed;1, not three.
                await writer.WriteAsync(new[] { "\"Variable\"", "\"" + name + ";1\"" });
            }
            // A file that is not CSV; the reader must leave it out, so only 1.csv and 2.csv reach
            // rows.
            File.WriteAllText(Path.Combine(_folder, "notes.xml"), "<skipped/>");

            var reader = new CsvReaderFactory().CreateReader(_folder, new CsvReaderParams());
            var rows = new Dictionary<string, List<string>>();
            var fileStarts = 0;
            await foreach (var row in reader)
            {
                // The test expects ShouldReset to be true on exactly one row per file, giving two
                // starts for two files.
                fileStarts += reader.ShouldReset() ? 1 : 0;
                var file = Path.GetFileName(reader.CurrentPath);
                // TryAdd makes the list on a file's first row and leaves it alone on later rows.
                rows.TryAdd(file, new List<string>());
                rows[file].Add(string.Join("|", row));
            }

            Assert.Equal(2, fileStarts);
            // The separator keyword line comes back as a row split at ';' into "sep=" and an empty
            // field, which joins to "sep=|"; the quotes around header and values are removed.
            Assert.Equal(new[] { "sep=|", "FileVersion|2.0", "RowType|Name", "Variable|Speed;1" }, rows["1.csv"]);
            Assert.Equal(new[] { "sep=|", "FileVersion|2.0", "RowType|Name", "Variable|Level;1" }, rows["2.csv"]);
            // Once the last row of the last file has been read, the progress reaches 1.
            Assert.Equal(1, reader.Progress);
        }

        [Fact]
        public void FactoryRefusesAPathThatDoesNotExist()
        {
            // The missing path is refused when the reader is made, not later when it is
            // enumerated.
            Assert.Throws<ArgumentException>(() => new CsvReaderFactory().CreateReader(Path.Combine(_folder, "missing"), new CsvReaderParams()));
        }

        [Fact]
        public async Task SqliteWriterFillsADatabaseThatIsThenCopiedEncrypted()
        {
            var dbPath = Path.Combine(_folder, "Users.db");
            using (var writer = new SqliteDbWriterFactory().GetWriter(dbPath, Bellero.Shared.SecureStringHelper.ConvertToSecureString("pw")))
            {
                await writer.CreateTableAsync("Users", new Dictionary<string, string> { ["Name"] = "TEXT", ["Level"] = "INTEGER" });
                // Values go in as text; the query's order by Level then puts Ann (1) before Bob
                // (2).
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

        // An empty text is copied as an empty text, so a row of a NOT NULL text column is kept.
        [Fact]
        public void EncryptedCopyKeepsARowWhoseTextIsEmpty()
        {
            var dbPath = CreateDatabase("Labels.db", "create table Texts (Id INTEGER, Comment TEXT NOT NULL); insert into Texts values (1, '');");

            var copyPath = Path.Combine(_folder, "LabelsCopy.db");
            new DbCryptoService().EncryptDb(dbPath, copyPath);

            Assert.Equal("", QueryScalar(copyPath, "select Comment from Texts where Id = 1"));
        }

        // As in the alarm template, a table may reference one created after it: its rows are copied too.
        [Fact]
        public void EncryptedCopyKeepsTheRowsOfATableReferencingALaterOne()
        {
            // Definitions names Types in its foreign key before Types exists; inserting into Types
            // first satisfies the reference in the source.
            var dbPath = CreateDatabase("Alarms.db", "create table Definitions (Id INTEGER, TypeId INTEGER, FOREIGN KEY(TypeId) REFERENCES Types); " +
                "create table Types (TypeId INTEGER PRIMARY KEY); insert into Types values (1); insert into Definitions values (7, 1);");

            var copyPath = Path.Combine(_folder, "AlarmsCopy.db");
            new DbCryptoService().EncryptDb(dbPath, copyPath);

            Assert.Equal(7L, QueryScalar(copyPath, "select Id from Definitions where TypeId = 1"));
        }

        // A target left over as some other file fails every statement of the copy: the call throws instead of
        // returning as if the database had been encrypted (its caller then replaces the source with the target).
        [Fact]
        public void EncryptedCopyThrowsWhenItsStatementsFail()
        {
            var dbPath = CreateDatabase("Plain.db", "create table Texts (Id INTEGER); insert into Texts values (1);");

            var copyPath = Path.Combine(_folder, "Plain.dbe");
            // A file already at the target path that is not a database.
            File.WriteAllText(copyPath, "not a database file, but long enough to have an SQLite header's size");
            Assert.Throws<InvalidOperationException>(() => new DbCryptoService().EncryptDb(dbPath, copyPath));
        }
    }
}
