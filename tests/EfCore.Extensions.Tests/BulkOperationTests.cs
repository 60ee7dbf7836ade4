/*
 * Tests the bulk insert, update and insert-or-update extensions of a DbContext against an
 * in-memory SQLite database. The constructor opens one connection and creates the schema, and
 * Dispose closes it, so each test starts with empty tables. Every context in a test is built on
 * that same open connection, so rows written by one context are seen by the next. Scalar reads and
 * writes through raw SQL on the same connection, bypassing EF. SeedItems and ReadItems write and
 * read through their own short-lived contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EfCore.Extensions.Tests
{
    public enum Color { Red, Green }

    public class Parent
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
        public List<Child> Children { get; set; } = new List<Child>();
    }

    /// <summary>
    /// Has no foreign key property: its "ParentId" column is a shadow property read through Parent.
    /// </summary>
    public class Child
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Parent Parent { get; set; }
    }

    public class Item
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Holds a connection it is given instead of a connection string, so several contexts in one
    /// test share the same in-memory database.
    /// </summary>
    public class TestContext : DbContext
    {
        private readonly SqliteConnection _connection;

        public TestContext(SqliteConnection connection) => _connection = connection;

        public DbSet<Parent> Parents { get; set; }
        public DbSet<Child> Children { get; set; }
        public DbSet<Item> Items { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) =>
            optionsBuilder.UseSqlite(_connection);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Parent and Child ids are never generated, so the ids the tests set (1, 2 and 10 to
            // 12) are written as given; Item keeps a table-assigned key, which the
            // insert-or-update test relies on.
            modelBuilder.Entity<Parent>().Property(p => p.Id).ValueGeneratedNever();
            // Stores the enum by name, so the insert test reads the text "Green" back rather than
            // a number.
            modelBuilder.Entity<Parent>().Property(p => p.Color).HasConversion<string>();
            modelBuilder.Entity<Child>().Property(c => c.Id).ValueGeneratedNever();
            // Code is the column the insert-or-update test matches on, and the unique index keeps
            // one row per code.
            modelBuilder.Entity<Item>().HasIndex(i => i.Code).IsUnique();
        }
    }

    public sealed class BulkOperationTests : IDisposable
    {
        /// <summary>
        /// An in-memory SQLite database lives only while a connection to it is open, and this
        /// connection belongs to the test class instance.
        /// </summary>
        private readonly SqliteConnection _connection = new SqliteConnection("DataSource=:memory:");

        public BulkOperationTests()
        {
            // The connection must be open before EnsureCreated; a connection left closed for EF to
            // open and close would drop the database after each use.
            _connection.Open();
            using var context = new TestContext(_connection);
            context.Database.EnsureCreated();
        }

        public void Dispose() => _connection.Dispose();

        /// <summary>
        /// SQLite hands back integers as long, which is why the assertions compare against values
        /// such as 2L.
        /// </summary>
        private object Scalar(string sql)
        {
            using var command = _connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar();
        }

        private void SeedItems()
        {
            using var context = new TestContext(_connection);
            context.Items.AddRange(new Item { Id = 1, Code = "a", Name = "A" }, new Item { Id = 2, Code = "b", Name = "B" });
            context.SaveChanges();
        }

        private List<Item> ReadItems()
        {
            using var context = new TestContext(_connection);
            return context.Items.AsNoTracking().OrderBy(i => i.Id).ToList();
        }

        /// <summary>
        /// The count of 5 is 2 parents plus 3 children; progress is reported once per parent
        /// against a total of 2, not per written row.
        /// </summary>
        [Fact]
        public void InsertWritesIncludedChildrenConvertedValuesAndReportsPrimaryProgress()
        {
            var first = new Parent { Id = 1, Name = "P1", Color = Color.Green };
            var second = new Parent { Id = 2, Name = "P2" };
            first.Children.Add(new Child { Id = 10, Name = "C1", Parent = first });
            first.Children.Add(new Child { Id = 11, Name = "C2", Parent = first });
            second.Children.Add(new Child { Id = 12, Name = "C3", Parent = second });
            var progress = new List<(int, int)>();

            using var context = new TestContext(_connection);
            int count = context.InsertBulk(new List<Parent> { first, second })
                .Include(p => p.Children)
                .WithProgressReporter((done, total) => progress.Add((done, total)))
                .Execute();

            Assert.Equal(5, count);
            Assert.Equal(new[] { (1, 2), (2, 2) }, progress);
            Assert.Equal("Green", Scalar("SELECT Color FROM Parents WHERE Id = 1"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM Children WHERE ParentId = 1"));
            // Child 12 has no ParentId property of its own; its shadow column is filled from its
            // Parent navigation, here the second parent, id 2.
            Assert.Equal(2L, Scalar("SELECT ParentId FROM Children WHERE Id = 12"));
        }

        [Fact]
        public async Task UpdateWritesOnlyTheRowWithTheEntityKey()
        {
            SeedItems();

            using var context = new TestContext(_connection);
            int count = await context.UpdateBulk(new List<Item> { new Item { Id = 1, Code = "a", Name = "A2" } })
                .ExecuteAsync();

            Assert.Equal(1, count);
            Assert.Equal(new[] { "A2", "B" }, ReadItems().Select(i => i.Name));
        }

        /// <summary>
        /// Rows are matched by Code rather than by key, and Id is left out of the written columns,
        /// so the matched row keeps its Id of 1.
        /// </summary>
        [Fact]
        public void InsertOrUpdateMatchesByUpdateByPropertiesAndSkipsExcluded()
        {
            SeedItems();
            var operationParams = new InsertOperationParams
            {
                UpdateByProperties = new List<string> { "Code" },
                PropertiesToExclude = new List<string> { "Id" }
            };

            using var context = new TestContext(_connection);
            context.InsertOrUpdateBulk(new List<Item>
            {
                new Item { Code = "a", Name = "A3" },
                new Item { Code = "c", Name = "C" }
            }, operationParams).Execute();

            // The matched row keeps its key; the new row gets one from the table.
            Assert.Equal(new[] { (1L, "a", "A3"), (2L, "b", "B"), (0L, "c", "C") },
                ReadItems().Select(i => (i.Id > 2 ? 0L : i.Id, i.Code, i.Name)));
        }

        [Fact]
        public void WithTableNameWritesToTheGivenTable()
        {
            // The WHERE 0 clause copies the columns of Items but none of its rows, giving an empty
            // table of the same shape.
            Scalar("CREATE TABLE items_copy AS SELECT * FROM Items WHERE 0;");

            using var context = new TestContext(_connection);
            context.InsertBulk(new List<Item> { new Item { Id = 5, Code = "x", Name = "X" } })
                .WithTableName(typeof(Item), "items_copy")
                .Execute();

            Assert.Equal("X", Scalar("SELECT Name FROM items_copy WHERE Id = 5 AND Code = 'x'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Items"));
        }
    }
}
