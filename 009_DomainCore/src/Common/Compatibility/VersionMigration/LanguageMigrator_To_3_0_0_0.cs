/*
 * Renames the language entry 'Hungaraian_Gothic' to 'Hungarian_Gothic' in region_table of the
 * legacy language database. Whether the table exists is checked through sqlite_master first, and a
 * database without region_table is left as it is. The work runs on one migrator that is disposed
 * afterwards.
 */
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class LanguageMigrator_To_3_0_0_0 : LegacyMigrationItemBase
    {
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public LanguageMigrator_To_3_0_0_0(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override Task MigrateAsync()
        {
            using (var dbMigrator = GeLegacyDbMigrator())
            {
                CorrectHungarianGothicLanguageName(dbMigrator);
            }

            return Task.CompletedTask;
        }

        public override ObjectType ObjectType => ObjectType.Language;

        private void CorrectHungarianGothicLanguageName(ILegacyDbMigrator languageDbMigrator)
        {
            // A null result is taken to mean that no table named region_table exists.
            var tableExists = languageDbMigrator.ExecuteScalar<string>("SELECT name FROM sqlite_master WHERE type='table' AND name='region_table'");
            if (tableExists is null)
            {
                return;
            }

            var data = languageDbMigrator.ExecuteScalar<object>("Select count(*) from region_table where languagename= 'Hungaraian_Gothic'");
            if (data is null)
            {
                return;
            }

            // Rows that already have the corrected name do not match the WHERE clause, so running
            // this again changes nothing.
            languageDbMigrator.ExecuteScalar<string>("update  region_table set languagename= 'Hungarian_Gothic'  where languagename='Hungaraian_Gothic'");
        }
    }
}
