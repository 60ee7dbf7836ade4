/*
 * Makes every per-region text table hold the same set of text ids. It reads the region ids from
 * region_table and collects the ids in each language{regionId} table. It then gathers every id
 * that one table has and another lacks, and inserts that id with the text [Empty] into each table
 * missing it. Nothing runs when region_table is absent or lists fewer than two regions, since
 * there is nothing to compare.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class LanguageTextMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_LANGUAGE";

        public LanguageTextMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        public override ObjectType ObjectType => ObjectType.Language;

        protected override Task MigrateAsync()
        {
            using (ILegacyDbMigrator languageDbMigrator = this.GeLegacyDbMigrator())
            {
                AddMissingRegionTexts(languageDbMigrator);
            }

            return Task.CompletedTask;
        }

        private void AddMissingRegionTexts(ILegacyDbMigrator dbMigrator)
        {
            if (dbMigrator.ExecuteScalar<string>(
                    "SELECT name FROM sqlite_master WHERE type='table' AND name='region_table'") == null)
            {
                return;
            }

            List<int> regionIds = this.RegionIds(dbMigrator).ToList();
            if (regionIds.Count < 2)
            {
                return;
            }

            this.AddMissingText(dbMigrator, regionIds);
        }

        private void AddMissingText(ILegacyDbMigrator dbMigrator, List<int> regionIds)
        {
            // Each region's ids are loaded once up front so the comparisons below don't query the
            // database again.
            var idsByRegions = new Dictionary<int, IList<int>>();
            foreach (int regionId in regionIds)
            {
                idsByRegions.Add(regionId, this.TextIds(dbMigrator, regionId).ToList());
            }

            var missedIds = new List<int>();
            // Comparing neighbours is enough: an id present in one table and absent from another
            // must change presence between some adjacent pair. Example: language1 holds 1,2,3 and
            // language2 holds 1,3,4, so the missed ids are 2 and 4.
            for (int i = 1; i < regionIds.Count; i++)
            {
                missedIds.AddRange(idsByRegions[regionIds[i]].Except(idsByRegions[regionIds[i - 1]]));
                missedIds.AddRange(idsByRegions[regionIds[i - 1]].Except(idsByRegions[regionIds[i]]));
            }

            List<int> distinctMissedIds = missedIds.Distinct().ToList();
            distinctMissedIds.Sort();

            this.AddMissingTextIds(dbMigrator, distinctMissedIds, regionIds);
        }

        private void AddMissingTextIds(ILegacyDbMigrator dbMigrator, IList<int> missedIds, IList<int> regionIds)
        {
            foreach (int regionId in regionIds)
            {
                foreach (int id in missedIds)
                {
                    // The per-table existence check means that, in the example, id 4 goes only
                    // into language1 and id 2 only into language2.
                    if (!this.IsTextExist(dbMigrator, id, regionId))
                    {
                        string tableName = $@"language{regionId}";
                        dbMigrator.Insert(tableName, new
                        {
                            id = id,
                            text = "[Empty]"
                        });
                    }
                }
            }
        }

        public bool IsTextExist(ILegacyDbMigrator dbMigrator, int id, int regionId)
        {
            // EXISTS yields 1 or 0, read back as a bool.
            string query = FormattableString.Invariant($"SELECT EXISTS(SELECT true FROM  language{regionId} WHERE id = {id})");
            return dbMigrator.ExecuteScalar<bool>(query);
        }

        public IEnumerable<int> TextIds(ILegacyDbMigrator dbMigrator, int regionId)
        {
            // An empty table returns an empty sequence before any reader is run.
            long count = dbMigrator.ExecuteScalar<long>($"select count(id) from language{regionId}");
            if (count == 0)
            {
                return Enumerable.Range(0, 0);
            }

            return dbMigrator.ExecuteReader($"select id as id from language{regionId}", null).Select(x =>
                (int) System.Convert.ChangeType(x["id"], typeof(int), CultureInfo.InvariantCulture));
        }

        public IEnumerable<int> RegionIds(ILegacyDbMigrator dbMigrator)
        {
            // DISTINCT matters here: AddMissingText adds each region id as a dictionary key, and a
            // repeated id would make that Add throw.
            return dbMigrator.ExecuteReader("select DISTINCT id from region_table", null).Select(x =>
                (int) System.Convert.ChangeType(x["id"], typeof(int), CultureInfo.InvariantCulture));
        }
    }
}
