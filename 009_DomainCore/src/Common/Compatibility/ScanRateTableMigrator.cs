/*
 * Copies scan-rate rows from a source database into new scan-rate entities for the destination.
 * The overrides supply the database context, the select query and the row conversion that the base
 * migrator works with. OnConnectionOpened makes sure a scanrate table with a default row exists.
 * Each row becomes one entity that keeps its old id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;

namespace Domain.Core.Common.Compatibility
{
    internal class ScanRateTableMigrator : DbToDbMigratorBase<ScanRateEntity>
    {
        #region Constructors

        /// <summary>
        /// Sort position for each converted row. It starts at 1 and rises by one per row for this
        /// instance, so Order follows the order in which the reader returns rows.
        /// </summary>
        private int _order = 1;

        public ScanRateTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) :
            base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        #endregion Constructors

        #region Methods

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            // isOldDb picks the source path, otherwise the destination path; StoreInfo is null
            // when no migration context was given.
            return new VariableDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            { StoreInfo = MigrationContext?.StoreInfo };
        }

        protected override string GetSelectQuery()
        {
            return @"SELECT Id, Name, Interval from ScanRate";
        }

        protected override async IAsyncEnumerable<(ScanRateEntity entity, LegacyId legacyId)> ConvertToEntitiesAsync(DbContextBase dbContext, DbDataReader record)
        {
            // No asynchronous work happens here; the awaited task is already complete.
            await Task.CompletedTask.ConfigureAwait(false);

            var id = Convert.ToInt64(record["id"].ToString(), CultureInfo.InvariantCulture);
            // Interval is divided by 100 with integer division, so a stored 100 becomes 1 and 250
            // becomes 2. The old id is used both as Id and as the legacy id.
            var entity = new ScanRateEntity
            {
                UniqueId = Guid.NewGuid(),
                Id = id,
                Name = PrimitiveValueConverter.ConvertToString(record[Constants.Name]),
                Interval = Convert.ToInt32(record["Interval"].ToString(), CultureInfo.InvariantCulture) / 100,
                Order = _order++
            };
            yield return (entity, new LegacyId(id));
        }

        protected override ObjectType GetObjectType()
        {
            return ObjectType.ScanRate;
        }

        protected override void OnConnectionOpened(DbConnection connection)
        {
            // Ensures that the table read by the select query exists, even in a database that
            // lacks it.
            CreateOldTablesInLegacyDbIfNotExists(connection);
        }

        private static void CreateOldTablesInLegacyDbIfNotExists(DbConnection connection)
        {
            using var command = connection.CreateCommand();
            command.CommandText = CreateScanRateTableQuery;
            command.ExecuteNonQuery();
        }

        private static string CreateScanRateTableQuery
        {
            get
            {
                // IF NOT EXISTS leaves an existing table as it is, and INSERT OR IGNORE adds the
                // default row with id 0 only when no row has that id. Its Interval of 100 migrates
                // to 1.
                const string query = @"CREATE TABLE IF NOT EXISTS scanrate (
                id   INTEGER PRIMARY KEY NOT NULL,
                Name TEXT,
                Interval INTEGER
            );
            INSERT OR IGNORE INTO scanrate(id, Name, Interval) VALUES(0, 'DefaultScanRate' , 100);";
                return query;
            }
        }

        #endregion Methods
    }
}
